/*
 * Declares the contract for a loading display that callers show, update with a title, cancel
 * action and progress, then hide; implementations decide how each call is rendered.
 */
using System;

namespace Core.Loading
{
    public interface ILoading
    {
        public bool IsVisible();
        
        public void Show(string val);

        /// <summary>
        /// The caller supplies the action, but the interface does not fix when an implementation
        /// invokes it.
        /// </summary>
        public void SetCancelButton(Action cancelAction);

        public void SetTitle(string val);

        /// <summary>
        /// 设置当前进度，0-1
        /// </summary>
        public void SetProgress(float val, long size);

        /// <summary>
        /// 设置进度
        /// </summary>
        public void SetProgress(string context, float percent);

        /// <summary>
        /// 设置数量进度
        /// </summary>
        public void SetProgressCount(int val, int size);
        
        public void Hide();
    }
}
