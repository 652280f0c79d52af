/*
 * Puts a choice label on a button and sizes it: SetTextAsync sets the text, waits one frame, then
 * sets the layout width to the text's preferred width plus padding and returns that width.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Core.Expo.Service
{
  public class ChoiceButton : MonoBehaviour
  {
    [SerializeField] private TMPro.TextMeshProUGUI tmp;
    [SerializeField] private LayoutElement layoutElement;
    [SerializeField] private Button button;

    public void AddAction(UnityEngine.Events.UnityAction action)
    {
      button.onClick.AddListener(action);
    }

    public async UniTask<float> SetTextAsync(string text, float padding)
    {
      ChangeText(text);
      return await ChangeSizeAsync(padding);
    }

    private async UniTask<float> ChangeSizeAsync(float padding)
    {
      await UniTask.DelayFrame(1);
      return ChangeSize(padding);
    }

    private float ChangeSize(float padding)
    {
      // A label measuring 300 units with padding 200 gives a preferred width of 500.
      var newWidth = tmp.GetPreferredValues().x + padding;
      layoutElement.preferredWidth = newWidth;
      return newWidth;
    }

    private void ChangeText(string text)
    {
      tmp.text = text;
    }
  }
}
