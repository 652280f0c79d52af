/*
 * Keeps reusable instances of a prefab component under one container and treats inactive objects
 * as free. The constructor pre-creates count inactive copies. GetFreeElement activates the first
 * free copy, or instantiates a new active one, so the pool grows on demand. RebuildPool
 * deactivates and reparents every element to make them all free again.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Core.ReportViewer
{
	public class PoolManager<T> where T : Component
	{
		private T ObjectPrefab { get; }
		private Transform Container { get; }
		public List<T> PoolElements { get; private set; } = new List<T>();
		
		public PoolManager(T prefab, int count, Transform container)
		{
			ObjectPrefab = prefab;
			Container = container;
			CreatePool(count);
		}

		public void RebuildPool()
		{
			foreach (var poolElement in PoolElements)
			{
				poolElement.gameObject.SetActive(false);
				poolElement.transform.SetParent(Container);
			}
		}

		public void ClearPool() {
			foreach (T poolElement in PoolElements) {
				Object.Destroy(poolElement.gameObject);
			}

			PoolElements.Clear();
		}

		private void CreatePool(int count)
		{
			PoolElements = new List<T>();
			
			for (int i = 0; i < count; i++)
			{
				CreateObject();
			}
		}

		private T CreateObject(bool isActiveByDefault = false)
		{
			T createdObject = Object.Instantiate(ObjectPrefab, new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity, Container);
			createdObject.gameObject.SetActive(isActiveByDefault);
			PoolElements.Add(createdObject);
			return createdObject.GetComponent<T>();
		}

		private bool HasFreeElement(out T element)
		{
			// With 3 pooled objects of which 2 are active, the inactive one is returned and
			// activated; if all 3 are active, nothing matches and GetFreeElement adds a fourth.
			foreach (var poolObject in PoolElements.Where(poolObject => poolObject.gameObject is var gameObject && gameObject is not null && !gameObject.activeSelf && !gameObject.activeInHierarchy))
			{
				element = poolObject;
				element.gameObject.SetActive(true);
				return true;
			}

			element = null;
			return false;
		}

		public T GetFreeElement() => HasFreeElement(out T element) ? element : CreateObject(true);
	}
}
