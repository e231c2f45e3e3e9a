// Stand-in for the Android platform's views: View, ViewGroup, layout inflation from the projects'
// Resources/layout XML, keys, attributes and colours. It draws nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;

namespace Android.Graphics
{
    /// <summary>
    /// A named colour; the launcher prints the name.
    /// </summary>
    public struct Color
    {
        public string Name { get; private set; }
        public static Color Black { get { return new Color { Name = "Black" }; } }
        public static Color White { get { return new Color { Name = "White" }; } }
        public static Color Yellow { get { return new Color { Name = "Yellow" }; } }
        public static Color Orange { get { return new Color { Name = "Orange" }; } }
        public override string ToString() { return Name; }
    }
}

namespace Android.Util
{
    public interface IAttributeSet { }
}

namespace Android.Text
{
    public class AfterTextChangedEventArgs : EventArgs { }
}

namespace Android.Views
{
    public enum Keycode { Enter = 66, Del = 67 }

    /// <summary>
    /// The android:id and android:text of a layout element.
    /// </summary>
    class XML_ATTRIBUTES : IAttributeSet
    {
        public int ID;
        public string TEXT;
    }

    public class View
    {
        public int Id { get; set; }
        public Color? BackgroundColor { get; private set; }
        public event EventHandler Click;
        public event EventHandler<KeyEventArgs> KeyPress;
        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public View(Context context, IAttributeSet attrs) { if (attrs is XML_ATTRIBUTES A) { Id = A.ID; } }
        public View(IntPtr javaReference, JniHandleOwnership transfer) { }

        public void SetBackgroundColor(Color color) { BackgroundColor = color; }

        public virtual T FindViewById<T>(int id) where T : View { return Id == id ? this as T : null; }

        public bool PerformClick() { Click?.Invoke(this, EventArgs.Empty); return true; }
        public bool RequestFocus() { FocusChange?.Invoke(this, new FocusChangeEventArgs(true)); return true; }
        public void ClearFocus() { FocusChange?.Invoke(this, new FocusChangeEventArgs(false)); }

        /// <summary>
        /// A key that a KeyPress handler leaves Handled goes no further; else the view's own
        /// handling takes it.
        /// </summary>
        public bool OnKeyDown(Keycode keyCode)
        {
            KeyEventArgs E = new KeyEventArgs(keyCode);
            KeyPress?.Invoke(this, E);
            return (KeyPress != null && E.Handled) || ON_KEY(keyCode);
        }

        protected virtual bool ON_KEY(Keycode keyCode) { return false; }

        public class KeyEventArgs : EventArgs
        {
            public KeyEventArgs(Keycode keyCode) { KeyCode = keyCode; }
            public Keycode KeyCode { get; private set; }
            public bool Handled { get; set; } = true;
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
            public bool HasFocus { get; private set; }
        }
    }

    public class ViewGroup : View
    {
        readonly List<View> CHILDREN = new List<View>();

        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public int ChildCount { get { return CHILDREN.Count; } }
        public View GetChildAt(int index) { return CHILDREN[index]; }
        public void AddView(View child) { CHILDREN.Add(child); }

        public override T FindViewById<T>(int id)
        {
            return base.FindViewById<T>(id) ?? CHILDREN.Select(C => C.FindViewById<T>(id)).FirstOrDefault(V => V != null);
        }
    }

    /// <summary>
    /// Finds the layout's name in a loaded assembly's Resource.Layout and reads
    /// layout/NAME.xml embedded in that assembly. An element with a dotted name is the project
    /// class of that full name (case aside); any other is the Android view of that name. Both are
    /// made through their (Context, IAttributeSet) constructor.
    /// </summary>
    public class LayoutInflater
    {
        readonly Context CONTEXT;
        LayoutInflater(Context context) { CONTEXT = context; }

        public static LayoutInflater FromContext(Context context) { return new LayoutInflater(context); }

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            foreach (Assembly A in AppDomain.CurrentDomain.GetAssemblies())
            {
                FieldInfo LAYOUT = RESOURCES(A, "Layout").FirstOrDefault(F => (int)F.GetValue(null) == resource);
                if (LAYOUT == null) { continue; }
                using Stream XML = A.GetManifestResourceStream("layout/" + LAYOUT.Name + ".xml");
                View VIEW = CREATE(XDocument.Load(XML).Root, A);
                if (root == null || !attachToRoot) { return VIEW; }
                root.AddView(VIEW);
                return root;
            }
            throw new ArgumentException("no layout " + resource);
        }

        View CREATE(XElement ELEMENT, Assembly A)
        {
            string NAME = ELEMENT.Name.LocalName;
            Type TYPE = NAME.Contains('.')
                ? AppDomain.CurrentDomain.GetAssemblies().Select(S => S.GetType(NAME, false, true)).First(T => T != null)
                : typeof(View).Assembly.GetTypes().First(T => T.Name == NAME && T.Namespace.StartsWith("Android."));
            XNamespace ANDROID = "http://schemas.android.com/apk/res/android";
            string ID = ((string)ELEMENT.Attribute(ANDROID + "id"))?.Replace("@+id/", "");
            XML_ATTRIBUTES ATTRIBUTES = new XML_ATTRIBUTES
            {
                ID = ID == null ? 0 : (int)RESOURCES(A, "Id").First(F => F.Name == ID).GetValue(null),
                TEXT = (string)ELEMENT.Attribute(ANDROID + "text"),
            };
            View VIEW = (View)Activator.CreateInstance(TYPE, CONTEXT, ATTRIBUTES);
            foreach (XElement CHILD in ELEMENT.Elements()) { ((ViewGroup)VIEW).AddView(CREATE(CHILD, A)); }
            return VIEW;
        }

        /// <summary>
        /// The constants of Resource.KIND in an assembly (Resource.Layout, Resource.Id).
        /// </summary>
        public static IEnumerable<FieldInfo> RESOURCES(Assembly A, string KIND)
        {
            if (A.IsDynamic) { return Enumerable.Empty<FieldInfo>(); }
            return A.GetTypes().Where(T => T.FullName.EndsWith(".Resource+" + KIND)).SelectMany(T => T.GetFields());
        }
    }
}
