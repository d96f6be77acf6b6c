/*
 * The constructor starts a background STA thread and blocks until that thread has its dispatcher
 * and its content, so Exit and HostVisual can be used as soon as construction returns. The content
 * hangs under a VisualTarget bound to the HostVisual, and the UI thread places that HostVisual in
 * its own tree. The two threads share the HostVisual, the event and the dispatcher field. Exit
 * stops that dispatcher; Run then disposes the source, and the thread ends.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace ZipItLite
{
    /// <summary>
    /// Creates a visual on a thread with its own dispatcher and shows it through HostVisual, so it
    /// keeps running while the UI thread is busy. Exit ends that thread.
    /// </summary>
    public class ThreadedVisualHelper
    {
        private readonly HostVisual _hostVisual = new HostVisual();
        /// <summary>
        /// Run sets this after the content is attached. The constructor waits on it, so _dispatcher
        /// is already set when the constructor returns.
        /// </summary>
        private readonly AutoResetEvent _created = new AutoResetEvent(false);
        private readonly Func<Visual> _createContent;
        private readonly Action _beforeCreate;
        private Dispatcher _dispatcher;

        public ThreadedVisualHelper(Func<Visual> createContent, Action beforeCreate)
        {
            _createContent = createContent;
            _beforeCreate = beforeCreate;

            Thread thread = new Thread(Run);
            // WPF elements need an STA thread. IsBackground lets the process end even if Exit is
            // never called.
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            _created.WaitOne();
        }

        public HostVisual HostVisual
        {
            get { return _hostVisual; }
        }

        public void Exit()
        {
            // This call is asynchronous: it returns at once, and soon after, Dispatcher.Run on the
            // worker thread returns.
            _dispatcher.BeginInvokeShutdown(DispatcherPriority.Send);
        }

        private void Run()
        {
            if (_beforeCreate != null)
                _beforeCreate();

            _dispatcher = Dispatcher.CurrentDispatcher;
            VisualTargetSource source = new VisualTargetSource(_hostVisual);
            // _createContent is called on the new thread, so the content belongs to that thread's
            // dispatcher, not to the UI thread.
            source.RootVisual = _createContent();
            _created.Set();

            // Pumps messages for the content until the shutdown requested by Exit. Only then is
            // the source disposed.
            Dispatcher.Run();
            source.Dispose();
        }

        /// <summary>
        /// Lays out the content and raises its Loaded event, which a bare VisualTarget does not.
        /// </summary>
        private sealed class VisualTargetSource : PresentationSource, IDisposable
        {
            private readonly VisualTarget _target;
            private bool _disposed;

            public VisualTargetSource(HostVisual hostVisual)
            {
                _target = new VisualTarget(hostVisual);
            }

            public override Visual RootVisual
            {
                get { return _target.RootVisual; }
                set
                {
                    Visual oldRoot = _target.RootVisual;
                    _target.RootVisual = value;
                    RootChanged(oldRoot, value);

                    UIElement root = value as UIElement;
                    if (root != null)
                    {
                        // The root is measured with unlimited space, so it takes its desired size.
                        // Arrange then places it at 0,0 with that size, because no window sizes
                        // it.
                        root.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                        root.Arrange(new Rect(root.DesiredSize));
                    }
                }
            }

            public override bool IsDisposed
            {
                get { return _disposed; }
            }

            /// <summary>
            /// The VisualTarget is the composition target; through it the content is drawn into the
            /// HostVisual.
            /// </summary>
            protected override CompositionTarget GetCompositionTargetCore()
            {
                return _target;
            }

            /// <summary>
            /// Called by Run after the dispatcher stops, on the thread that created the target.
            /// </summary>
            public void Dispose()
            {
                _target.Dispose();
                _disposed = true;
            }
        }
    }
}
