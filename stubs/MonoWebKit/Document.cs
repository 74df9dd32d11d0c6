// Stand-in for the browser engine behind Mono's WebBrowser: the loaded page as Mono's HtmlDocument sees it.
// Only InvokeScript does real work; the other members of the interfaces are the least that compiles.
using System;
using AngleSharp.Js;
using Mono.WebBrowser.DOM;

#pragma warning disable 67 // events of the interfaces that this engine never raises

namespace Mono.WebKit
{
    /// <summary>
    /// Wraps one AngleSharp page for Mono's HtmlDocument. InvokeScript runs the script through
    /// AngleSharp.Js and returns any result that is neither null nor a Jint value as an
    /// invariant-culture string. Url reads the page's address and Type reports Document. The other
    /// properties never get a value and stay at their defaults.
    /// </summary>
    internal class Document : IDocument
    {
        public Document(AngleSharp.Dom.IDocument page)
        {
            Page = page;
        }

        public AngleSharp.Dom.IDocument Page { get; }

        /// <summary>Evaluates the script in the page; its result as a string, null for null and undefined.</summary>
        public string InvokeScript(string script)
        {
            object result = Page.ExecuteScript(script);
            return result == null || result is Jint.Native.JsValue ? null : Convert.ToString(result, System.Globalization.CultureInfo.InvariantCulture);
        }

        public IElement Active { get; }
        public string ActiveLinkColor { get; set; }
        public IElementCollection Anchors { get; }
        public IElementCollection Applets { get; }
        public string Background { get; set; }
        public string BackColor { get; set; }
        public IElement Body { get; }
        public string Charset { get; set; }
        public string Cookie { get; set; }
        public IElement DocumentElement { get; }
        public IDocumentType DocType { get; }
        public string Domain { get; }
        public string ForeColor { get; set; }
        public IElementCollection Forms { get; }
        public IElementCollection Images { get; }
        public IDOMImplementation Implementation { get; }
        public string LinkColor { get; set; }
        public IElementCollection Links { get; }
        public IStylesheetList Stylesheets { get; }
        public string Title { get; set; }
        public string Url { get { return Page.Url; } }
        public string VisitedLinkColor { get; set; }
        public IWindow Window { get; }
        public IAttributeCollection Attributes { get; }
        public INodeList ChildNodes { get; }
        public INode FirstChild { get; }
        public INode LastChild { get; }
        public string LocalName { get; }
        public INode Next { get; }
        public IDocument Owner { get; }
        public INode Parent { get; }
        public INode Previous { get; }
        public NodeType Type { get { return NodeType.Document; } }
        public string Value { get; set; }
        public IntPtr AccessibleObject { get; }

        public IAttribute CreateAttribute(string name) { throw new NotSupportedException(); }
        public IElement CreateElement(string tagName) { throw new NotSupportedException(); }
        public IElement GetElementById(string id) { throw new NotSupportedException(); }
        public IElement GetElement(int x, int y) { throw new NotSupportedException(); }
        public IElementCollection GetElementsByTagName(string name) { throw new NotSupportedException(); }
        public void Write(string text) { throw new NotSupportedException(); }
        public INode InsertBefore(INode child, INode refChild) { throw new NotSupportedException(); }
        public INode ReplaceChild(INode child, INode oldChild) { throw new NotSupportedException(); }
        public INode RemoveChild(INode child) { throw new NotSupportedException(); }
        public INode AppendChild(INode child) { throw new NotSupportedException(); }
        public void FireEvent(string name) { throw new NotSupportedException(); }
        public void AttachEventHandler(string name, EventHandler handler) { throw new NotSupportedException(); }
        public void DetachEventHandler(string name, EventHandler handler) { throw new NotSupportedException(); }
        public void AttachEventHandler(string name, Delegate handler) { throw new NotSupportedException(); }
        public void DetachEventHandler(string name, Delegate handler) { throw new NotSupportedException(); }

        public event EventHandler LoadStopped;
        public event NodeEventHandler Click, DoubleClick, KeyDown, KeyPress, KeyUp, MouseDown, MouseEnter, MouseLeave, MouseMove, MouseOver, MouseUp, OnFocus, OnBlur;
    }
}
