// Stand-in for the browser engine behind Mono's WebBrowser control (Mono.WebBrowser.IWebBrowser),
// which Debian's Mono does not ship. Mono loads it by the name mono-webkit when MONO_BROWSER_ENGINE=webkit.
// It loads local pages and runs their scripts with AngleSharp and AngleSharp.Js; it draws nothing.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using AngleSharp;
using AngleSharp.Browser;
using AngleSharp.Io;
using AngleSharp.Js;
using Mono.WebBrowser;
using Mono.WebBrowser.DOM;
using WinForms = System.Windows.Forms;

#pragma warning disable 67 // events of the interfaces that this engine never raises

namespace Mono.WebKit
{
    public class WebBrowser : IWebBrowser
    {
        private static readonly MethodInfo onNavigating = typeof(WinForms.WebBrowser).GetMethod("OnNavigating", BindingFlags.Instance | BindingFlags.NonPublic);
        private readonly ConcurrentQueue<string> links = new ConcurrentQueue<string>();
        private readonly Navigator navigation;
        private IntPtr handle;
        private bool loading;
        private string address;
        private Document document;

        public WebBrowser()
        {
            navigation = new Navigator(this);
        }

        private WinForms.Control Control { get { return WinForms.Control.FromHandle(handle); } }

        public bool Load(IntPtr handle, int width, int height)
        {
            this.handle = handle;
            return true;
        }

        /// <summary>Loads the local file that the url names later on the UI thread, as IE does.</summary>
        internal void Go(string url)
        {
            loading = true;
            Post(() => LoadPage(url));
        }

        private void LoadPage(string url)
        {
            int query = url.IndexOf('?');
            string path = query < 0 ? url : url.Substring(0, query);
            address = new Uri(Path.GetFullPath(path)).AbsoluteUri + (query < 0 ? "" : url.Substring(query));
            document = null;
            LoadStarted?.Invoke(this, new LoadStartedEventArgs(address, null));
            IConfiguration config = Configuration.Default.WithRequesters().WithDefaultLoader(new LoaderOptions { IsResourceLoadingEnabled = true })
                .WithJs().With<INavigationHandler>(context => new Links(this));
            string html = File.ReadAllText(path);
            // AngleSharp works asynchronously; run it off the UI thread so that nothing waits on the UI thread itself.
            AngleSharp.Dom.IDocument page = Task.Run(() => BrowsingContext.New(config).OpenAsync(r => r.Content(html).Address(address))).Result;
            document = new Document(page);
            LoadCommited?.Invoke(this, new LoadCommitedEventArgs(address));
            LoadFinished?.Invoke(this, new LoadFinishedEventArgs(address));
            loading = false;
            Post(FollowLinks);
        }

        /// <summary>
        /// Mono's WebBrowser refreshes whenever its form is disabled or enabled, as around another
        /// dialog, and drops its Document; IE keeps the page, so the page stays loaded as it is.
        /// </summary>
        internal void Reload()
        {
            if (document != null)
                LoadFinished?.Invoke(this, new LoadFinishedEventArgs(address));
        }

        /// <summary>A page's navigation to a url: it reaches the control's Navigating handlers later on the UI thread, after any load.</summary>
        private void Follow(string url)
        {
            links.Enqueue(url);
            if (!loading)
                Post(FollowLinks);
        }

        private void FollowLinks()
        {
            string url;
            while (!loading && links.TryDequeue(out url))
            {
                // Mono's WebBrowser drops its Document when the engine raises LoadStarted, so the
                // control's own OnNavigating is raised instead: the handlers then use the page.
                onNavigating.Invoke(Control, new object[] { new WinForms.WebBrowserNavigatingEventArgs(new Uri(url), null) });
            }
        }

        /// <summary>
        /// Runs the action later on the UI thread. Mono keeps what it throws for an EndInvoke that
        /// nobody calls, so it is reported as WinForms reports an exception in an event handler.
        /// </summary>
        private void Post(Action action)
        {
            Control.BeginInvoke(new Action(() =>
            {
                try
                {
                    action();
                }
                catch (System.Exception e)
                {
                    WinForms.Application.OnThreadException(e is TargetInvocationException ? e.InnerException : e);
                }
            }));
        }

        private class Links : INavigationHandler
        {
            private readonly WebBrowser owner;

            public Links(WebBrowser owner)
            {
                this.owner = owner;
            }

            public bool SupportsProtocol(string protocol)
            {
                return protocol != "javascript";
            }

            public Task<AngleSharp.Dom.IDocument> NavigateAsync(DocumentRequest request, CancellationToken token)
            {
                var page = (AngleSharp.Dom.IDocument)request.Source;
                if (request.Target.Scheme == "skp")
                {
                    owner.Follow(request.Target.Href);
                    // IE stays on the page. Its location goes back too, or AngleSharp would not
                    // follow the same link a second time.
                    page.Location.Href = owner.address;
                }
                return Task.FromResult(page);
            }
        }

        public IDocument Document { get { return document; } }
        public INavigation Navigation { get { return navigation; } }
        public bool Initialized { get { return true; } }
        public IWindow Window { get { return null; } }
        public bool Offline { get; set; }

        public void Shutdown() { }
        public void FocusIn(FocusOption focus) { }
        public void FocusOut() { }
        public void Activate() { }
        public void Deactivate() { }
        public void Resize(int width, int height) { }
        public void Render(byte[] data) { throw new NotSupportedException(); }
        public void Render(string html) { throw new NotSupportedException(); }
        public void Render(string html, string uri, string contentType) { throw new NotSupportedException(); }
        public void ExecuteScript(string script) { throw new NotSupportedException(); }

        public event NodeEventHandler KeyDown, KeyPress, KeyUp, MouseClick, MouseDoubleClick, MouseDown, MouseEnter, MouseLeave, MouseMove, MouseUp;
        public event EventHandler Focus;
        public event CreateNewWindowEventHandler CreateNewWindow;
        public event AlertEventHandler Alert;
        public event LoadStartedEventHandler LoadStarted;
        public event LoadCommitedEventHandler LoadCommited;
        public event ProgressChangedEventHandler ProgressChanged;
        public event LoadFinishedEventHandler LoadFinished;
        public event StatusChangedEventHandler StatusChanged;
        public event SecurityChangedEventHandler SecurityChanged;
        public event ContextMenuEventHandler ContextMenuShown;
        public event NavigationRequestedEventHandler NavigationRequested;
    }

    internal class Navigator : INavigation
    {
        private readonly WebBrowser owner;

        public Navigator(WebBrowser owner)
        {
            this.owner = owner;
        }

        public void Go(string url)
        {
            owner.Go(url);
        }

        public void Go(string url, LoadFlags flags)
        {
            owner.Go(url);
        }

        public bool CanGoBack { get { return false; } }
        public bool CanGoForward { get { return false; } }
        public int HistoryCount { get { return 1; } }
        public bool Back() { return false; }
        public bool Forward() { return false; }
        public void Home() { }
        public void Reload() { owner.Reload(); }
        public void Reload(ReloadOption option) { owner.Reload(); }
        public void Stop() { }
        public void Go(int index) { }
        public void Go(int index, bool relative) { }
    }
}
