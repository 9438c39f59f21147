// Stands in for Android: android.view.ViewGroup and ViewParent (a view holding child views).
using System.Collections.Generic;
using Android.Content;

namespace Android.Views
{
    public interface IViewParent
    {
        IViewParent Parent { get; }
        void RequestDisallowInterceptTouchEvent(bool disallowIntercept);
    }

    public class ViewGroup : View, IViewParent
    {
        public class LayoutParams : Java.Lang.Object
        {
            public LayoutParams(int width, int height) { Width = width; Height = height; }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public bool DisallowInterceptTouchEvent { get; private set; }

        public virtual void AddView(View child)
        {
            if (child.Parent != null) throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            children.Add(child);
            child.Parent = this;
        }

        public virtual void RemoveView(View view)
        {
            if (children.Remove(view)) view.Parent = null;
        }

        public void RemoveAllViews()
        {
            foreach (View v in children) v.Parent = null;
            children.Clear();
        }

        public virtual void RequestDisallowInterceptTouchEvent(bool disallowIntercept)
        {
            // Always passes the request upward; Android stops when the flag already has this
            // value.
            DisallowInterceptTouchEvent = disallowIntercept;
            Parent?.RequestDisallowInterceptTouchEvent(disallowIntercept);
        }

        internal override View FindViewTraversal(int id)
        {
            if (Id == id) return this;
            foreach (View v in children)
            {
                View found = v.FindViewTraversal(id);
                if (found != null) return found;
            }
            return null;
        }
    }
}
