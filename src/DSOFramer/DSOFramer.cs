/*
 * Adapts the DSOFramer control's COM connection-point events to ordinary .NET events.
 * _DFramerCtlEvents_EventProvider wraps the control's IConnectionPointContainer, and on the first
 * subscription Init looks up the connection point. From then on, each add accessor creates a new
 * _DFramerCtlEvents_SinkHelper holding only that one delegate, advises it as a separate sink and
 * keeps it in a list with its cookie. When the control fires an event, the advised helpers receive
 * the call, and only a helper whose field for that event is set invokes its delegate. Remove
 * accessors unadvise the matching helper and release the connection point once the last one
 * leaves; Dispose or the finalizer unadvises whatever remains.
 */
namespace DSOFramer
{
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Threading;

    /// <summary>
    /// COM sink object: the provider sets one delegate field and the cookie, and the control calls
    /// its interface methods directly. FHidden hides it from type library browsers, and it exposes
    /// no class interface.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class _DFramerCtlEvents_SinkHelper : _DFramerCtlEvents
    {
        /// <summary>
        /// Each delegate field starts null, and in helpers created by the provider exactly one of
        /// them is assigned; this is how a remove accessor tells which event a helper belongs to.
        /// </summary>
        public _DFramerCtlEvents_OnActivationChangeEventHandler m_OnActivationChangeDelegate;
        public _DFramerCtlEvents_BeforeDocumentClosedEventHandler m_BeforeDocumentClosedDelegate;
        public _DFramerCtlEvents_BeforeDocumentSavedEventHandler m_BeforeDocumentSavedDelegate;
        public _DFramerCtlEvents_OnDocumentClosedEventHandler m_OnDocumentClosedDelegate;
        public _DFramerCtlEvents_OnDocumentOpenedEventHandler m_OnDocumentOpenedDelegate;
        public _DFramerCtlEvents_OnFileCommandEventHandler m_OnFileCommandDelegate;
        public _DFramerCtlEvents_OnPrintPreviewExitEventHandler m_OnPrintPreviewExitDelegate;
        public _DFramerCtlEvents_OnSaveCompletedEventHandler m_OnSaveCompletedDelegate;
        /// <summary>
        /// Cookie returned by IConnectionPoint.Advise for this helper; the provider passes it back
        /// to Unadvise to disconnect exactly this sink.
        /// </summary>
        public int m_dwCookie;

        /// <summary>
        /// Internal, so only code in this assembly creates sinks; all fields start cleared, and the
        /// provider fills in the cookie and one delegate after Advise returns.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal _DFramerCtlEvents_SinkHelper()
        {
            this.m_dwCookie = 0;
            this.m_OnFileCommandDelegate = null;
            this.m_OnDocumentOpenedDelegate = null;
            this.m_OnDocumentClosedDelegate = null;
            this.m_OnActivationChangeDelegate = null;
            this.m_BeforeDocumentClosedDelegate = null;
            this.m_BeforeDocumentSavedDelegate = null;
            this.m_OnPrintPreviewExitDelegate = null;
            this.m_OnSaveCompletedDelegate = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BeforeDocumentClosed(object document, ref bool c)
        {
            // A helper created for another event has this field null, so the call is ignored and c
            // keeps the value the control passed in.
            if (this.m_BeforeDocumentClosedDelegate != null)
            {
                // Passing c by ref lets a handler set it, and the new value goes back to the
                // control through the COM ref parameter; this is how a close can be refused.
                this.m_BeforeDocumentClosedDelegate(document, ref c);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BeforeDocumentSaved(object document, string location, ref bool g)
        {
            if (this.m_BeforeDocumentSavedDelegate != null)
            {
                // g is forwarded by ref the same way, so a handler can veto the save to location.
                this.m_BeforeDocumentSavedDelegate(document, location, ref g);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnActivationChange(bool c)
        {
            // The null check filters out helpers subscribed to other events, since the control
            // calls each advised sink for every event.
            if (this.m_OnActivationChangeDelegate != null)
            {
                this.m_OnActivationChangeDelegate(c);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnDocumentClosed()
        {
            if (this.m_OnDocumentClosedDelegate != null)
            {
                // Invoked only on the helper that was added through OnDocumentClosed; other
                // helpers return without effect.
                this.m_OnDocumentClosedDelegate();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnDocumentOpened(string c, object e)
        {
            // c is the file string and e the document object, handed to the delegate in the same
            // order.
            if (this.m_OnDocumentOpenedDelegate != null)
            {
                this.m_OnDocumentOpenedDelegate(c, e);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnFileCommand(dsoFileCommandType c, ref bool e)
        {
            // e is the cancel flag, passed by ref so the handler's value reaches the control; when
            // no delegate is set it stays as received.
            if (this.m_OnFileCommandDelegate != null)
            {
                this.m_OnFileCommandDelegate(c, ref e);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnPrintPreviewExit()
        {
            // Forwarded, with no data, only when this helper holds a print-preview-exit delegate.
            if (this.m_OnPrintPreviewExitDelegate != null)
            {
                this.m_OnPrintPreviewExitDelegate();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnSaveCompleted(object c, string e, string g)
        {
            // c, e and g are the document, its name and its full location, passed through
            // unchanged.
            if (this.m_OnSaveCompletedDelegate != null)
            {
                this.m_OnSaveCompletedDelegate(c, e, g);
            }
        }
    }

    /// <summary>
    /// Implements the control's event interface by keeping one COM sink per subscription. All add,
    /// remove and cleanup code locks on the provider instance itself, so subscriptions from several
    /// threads are applied one at a time.
    /// </summary>
    internal sealed class _DFramerCtlEvents_EventProvider : _DFramerCtlEvents_Event, IDisposable
    {
        /// <summary>
        /// Helpers currently advised, in subscription order; null until the first add and set back
        /// to null whenever the connection point is released.
        /// </summary>
        private ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Connection point for the control's events; null also marks that no sink is advised,
        /// which is what each add checks before calling Init.
        /// </summary>
        private IConnectionPoint m_ConnectionPoint;
        /// <summary>
        /// Source of the connection point, cast from the object given to the constructor and kept
        /// for later Init calls.
        /// </summary>
        private IConnectionPointContainer m_ConnectionPointContainer;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public _DFramerCtlEvents_EventProvider(object RefObject)
        {
            // The cast throws InvalidCastException if RefObject does not implement
            // IConnectionPointContainer; nothing is connected until the first subscription.
            this.m_ConnectionPointContainer = (IConnectionPointContainer) RefObject;
        }

        public event _DFramerCtlEvents_OnActivationChangeEventHandler OnActivationChange
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                // The lock is held for the whole add so that Init, Advise and the list update
                // happen together; finally releases it even when Advise throws.
                Monitor.Enter(this);
                try
                {
                    // Connects lazily on the first subscription, and again after a removal has
                    // released the connection point.
                    if (this.m_ConnectionPoint == null)
                    {
                        this.Init();
                    }
                    // A fresh helper is created per subscription, even for the same delegate added
                    // twice, and each one gets its own Advise and cookie.
                    _DFramerCtlEvents_SinkHelper helper = new _DFramerCtlEvents_SinkHelper();
                    int m_dwCookie = 0;
                    // The control may call the helper as soon as Advise returns; until the
                    // delegate is assigned below, its methods find null and do nothing.
                    this.m_ConnectionPoint.Advise(helper, out m_dwCookie);
                    helper.m_dwCookie = m_dwCookie;
                    helper.m_OnActivationChangeDelegate = value;
                    // Added only after Advise returned, so every list entry carries a cookie from
                    // Advise.
                    this.m_aEventSinkHelpers.Add(helper);
                }
                finally
                {
                    Monitor.Exit(this);
                }
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                Monitor.Enter(this);
                try
                {
                    // Null when nothing was ever added or everything was removed; a remove then
                    // does nothing.
                    if (this.m_aEventSinkHelpers != null)
                    {
                        int count = this.m_aEventSinkHelpers.Count;
                        int index = 0;
                        // count is taken once before the loop, and the loop stops after the first
                        // match, so it never reads past the shortened list.
                        if (0 < count)
                        {
                            do
                            {
                                _DFramerCtlEvents_SinkHelper helper = (_DFramerCtlEvents_SinkHelper) this.m_aEventSinkHelpers[index];
                                // This helper belongs to another event, so it is skipped.
                                if (helper.m_OnActivationChangeDelegate == null)
                                {
                                    index++;
                                    continue;
                                }
                                // Delegate equality means the same target and method. Only the
                                // first matching helper is removed, so a delegate added twice
                                // needs two removes.
                                if (helper.m_OnActivationChangeDelegate.Equals(value))
                                {
                                    this.m_aEventSinkHelpers.RemoveAt(index);
                                    this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                    // count is the size before RemoveAt, so count 1 means the list
                                    // is now empty. Example: with two helpers, removing one sees
                                    // count 2 and keeps the connection; removing the other sees
                                    // count 1, releases the connection point and nulls both
                                    // fields, so the next add calls Init again.
                                    if (count <= 1)
                                    {
                                        Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                        this.m_ConnectionPoint = null;
                                        this.m_aEventSinkHelpers = null;
                                    }
                                    break;
                                }
                                index++;
                            }
                            while (index < count);
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(this);
                }
            }
        }

        public event _DFramerCtlEvents_BeforeDocumentClosedEventHandler BeforeDocumentClosed
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                Monitor.Enter(this);
                try
                {
                    // Same lazy connect as the other add accessors; the first add for any event
                    // creates the shared connection point and list.
                    if (this.m_ConnectionPoint == null)
                    {
                        this.Init();
                    }
                    // This helper will route only BeforeDocumentClosed calls, which carry the ref
                    // cancel flag back to the control.
                    _DFramerCtlEvents_SinkHelper helper = new _DFramerCtlEvents_SinkHelper();
                    int m_dwCookie = 0;
                    this.m_ConnectionPoint.Advise(helper, out m_dwCookie);
                    helper.m_dwCookie = m_dwCookie;
                    // Assigned after Advise; a close arriving in between reaches a helper whose
                    // field is still null, and nothing is invoked.
                    helper.m_BeforeDocumentClosedDelegate = value;
                    this.m_aEventSinkHelpers.Add(helper);
                }
                finally
                {
                    Monitor.Exit(this);
                }
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                Monitor.Enter(this);
                try
                {
                    if (this.m_aEventSinkHelpers != null)
                    {
                        int count = this.m_aEventSinkHelpers.Count;
                        int index = 0;
                        if (0 < count)
                        {
                            do
                            {
                                _DFramerCtlEvents_SinkHelper helper = (_DFramerCtlEvents_SinkHelper) this.m_aEventSinkHelpers[index];
                                // Helpers for other events share the list and are stepped over
                                // here.
                                if (helper.m_BeforeDocumentClosedDelegate == null)
                                {
                                    index++;
                                    continue;
                                }
                                if (helper.m_BeforeDocumentClosedDelegate.Equals(value))
                                {
                                    // Removes the helper from the list, then disconnects it using
                                    // the cookie stored at add time.
                                    this.m_aEventSinkHelpers.RemoveAt(index);
                                    this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                    if (count <= 1)
                                    {
                                        // The last sink is gone, so the COM connection point
                                        // reference is released.
                                        Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                        this.m_ConnectionPoint = null;
                                        this.m_aEventSinkHelpers = null;
                                    }
                                    break;
                                }
                                index++;
                            }
                            while (index < count);
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(this);
                }
            }
        }

        public event _DFramerCtlEvents_BeforeDocumentSavedEventHandler BeforeDocumentSaved
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                Monitor.Enter(this);
                try
                {
                    // Init runs inside the lock, so two threads adding at once cannot both create
                    // a connection point.
                    if (this.m_ConnectionPoint == null)
                    {
                        this.Init();
                    }
                    _DFramerCtlEvents_SinkHelper helper = new _DFramerCtlEvents_SinkHelper();
                    int m_dwCookie = 0;
                    // Advise registers the helper with the control; if it throws, the helper is
                    // dropped and the list stays unchanged.
                    this.m_ConnectionPoint.Advise(helper, out m_dwCookie);
                    helper.m_dwCookie = m_dwCookie;
                    helper.m_BeforeDocumentSavedDelegate = value;
                    this.m_aEventSinkHelpers.Add(helper);
                }
                finally
                {
                    Monitor.Exit(this);
                }
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                Monitor.Enter(this);
                try
                {
                    // A remove with no prior add, or one for a delegate never added, leaves
                    // everything as it was.
                    if (this.m_aEventSinkHelpers != null)
                    {
                        int count = this.m_aEventSinkHelpers.Count;
                        int index = 0;
                        if (0 < count)
                        {
                            do
                            {
                                _DFramerCtlEvents_SinkHelper helper = (_DFramerCtlEvents_SinkHelper) this.m_aEventSinkHelpers[index];
                                if (helper.m_BeforeDocumentSavedDelegate == null)
                                {
                                    index++;
                                    continue;
                                }
                                if (helper.m_BeforeDocumentSavedDelegate.Equals(value))
                                {
                                    this.m_aEventSinkHelpers.RemoveAt(index);
                                    this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                    // The connection point is released and the fields nulled only
                                    // when this removal emptied the list.
                                    if (count <= 1)
                                    {
                                        Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                        this.m_ConnectionPoint = null;
                                        this.m_aEventSinkHelpers = null;
                                    }
                                    break;
                                }
                                index++;
                            }
                            while (index < count);
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(this);
                }
            }
        }

        public event _DFramerCtlEvents_OnDocumentOpenedEventHandler OnDocumentOpened
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                Monitor.Enter(this);
                try
                {
                    if (this.m_ConnectionPoint == null)
                    {
                        this.Init();
                    }
                    // One helper, one cookie, one delegate: with three subscriptions across
                    // different events, the list holds three helpers, each advised separately.
                    _DFramerCtlEvents_SinkHelper helper = new _DFramerCtlEvents_SinkHelper();
                    int m_dwCookie = 0;
                    this.m_ConnectionPoint.Advise(helper, out m_dwCookie);
                    helper.m_dwCookie = m_dwCookie;
                    helper.m_OnDocumentOpenedDelegate = value;
                    this.m_aEventSinkHelpers.Add(helper);
                }
                finally
                {
                    Monitor.Exit(this);
                }
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                Monitor.Enter(this);
                try
                {
                    if (this.m_aEventSinkHelpers != null)
                    {
                        int count = this.m_aEventSinkHelpers.Count;
                        int index = 0;
                        if (0 < count)
                        {
                            do
                            {
                                // The cast holds because the add accessors put only SinkHelper
                                // instances into this list.
                                _DFramerCtlEvents_SinkHelper helper = (_DFramerCtlEvents_SinkHelper) this.m_aEventSinkHelpers[index];
                                if (helper.m_OnDocumentOpenedDelegate == null)
                                {
                                    index++;
                                    continue;
                                }
                                if (helper.m_OnDocumentOpenedDelegate.Equals(value))
                                {
                                    this.m_aEventSinkHelpers.RemoveAt(index);
                                    // The cookie handed out at add identifies this sink to the
                                    // connection point.
                                    this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                    if (count <= 1)
                                    {
                                        Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                        this.m_ConnectionPoint = null;
                                        this.m_aEventSinkHelpers = null;
                                    }
                                    break;
                                }
                                index++;
                            }
                            while (index < count);
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(this);
                }
            }
        }

        public event _DFramerCtlEvents_OnDocumentClosedEventHandler OnDocumentClosed
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                Monitor.Enter(this);
                try
                {
                    // Lazy connect, followed by a dedicated helper for the parameterless close
                    // notification.
                    if (this.m_ConnectionPoint == null)
                    {
                        this.Init();
                    }
                    _DFramerCtlEvents_SinkHelper helper = new _DFramerCtlEvents_SinkHelper();
                    int m_dwCookie = 0;
                    this.m_ConnectionPoint.Advise(helper, out m_dwCookie);
                    helper.m_dwCookie = m_dwCookie;
                    helper.m_OnDocumentClosedDelegate = value;
                    this.m_aEventSinkHelpers.Add(helper);
                }
                finally
                {
                    Monitor.Exit(this);
                }
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                Monitor.Enter(this);
                try
                {
                    if (this.m_aEventSinkHelpers != null)
                    {
                        int count = this.m_aEventSinkHelpers.Count;
                        int index = 0;
                        if (0 < count)
                        {
                            do
                            {
                                _DFramerCtlEvents_SinkHelper helper = (_DFramerCtlEvents_SinkHelper) this.m_aEventSinkHelpers[index];
                                if (helper.m_OnDocumentClosedDelegate == null)
                                {
                                    index++;
                                    continue;
                                }
                                // First match wins; later helpers holding the same delegate stay
                                // advised.
                                if (helper.m_OnDocumentClosedDelegate.Equals(value))
                                {
                                    this.m_aEventSinkHelpers.RemoveAt(index);
                                    this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                    // The fields are reset so that a later add goes through Init
                                    // and creates a new list.
                                    if (count <= 1)
                                    {
                                        Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                        this.m_ConnectionPoint = null;
                                        this.m_aEventSinkHelpers = null;
                                    }
                                    break;
                                }
                                index++;
                            }
                            while (index < count);
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(this);
                }
            }
        }

        public event _DFramerCtlEvents_OnFileCommandEventHandler OnFileCommand
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                Monitor.Enter(this);
                try
                {
                    if (this.m_ConnectionPoint == null)
                    {
                        this.Init();
                    }
                    _DFramerCtlEvents_SinkHelper helper = new _DFramerCtlEvents_SinkHelper();
                    int m_dwCookie = 0;
                    this.m_ConnectionPoint.Advise(helper, out m_dwCookie);
                    helper.m_dwCookie = m_dwCookie;
                    // The file-command delegate receives a ref cancel flag through the helper, so
                    // this subscription can stop the command.
                    helper.m_OnFileCommandDelegate = value;
                    this.m_aEventSinkHelpers.Add(helper);
                }
                finally
                {
                    Monitor.Exit(this);
                }
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                Monitor.Enter(this);
                try
                {
                    if (this.m_aEventSinkHelpers != null)
                    {
                        int count = this.m_aEventSinkHelpers.Count;
                        int index = 0;
                        if (0 < count)
                        {
                            do
                            {
                                _DFramerCtlEvents_SinkHelper helper = (_DFramerCtlEvents_SinkHelper) this.m_aEventSinkHelpers[index];
                                if (helper.m_OnFileCommandDelegate == null)
                                {
                                    index++;
                                    continue;
                                }
                                if (helper.m_OnFileCommandDelegate.Equals(value))
                                {
                                    this.m_aEventSinkHelpers.RemoveAt(index);
                                    // Unadvise runs after the list removal; the remaining helpers
                                    // keep their own cookies and stay connected.
                                    this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                    if (count <= 1)
                                    {
                                        Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                        this.m_ConnectionPoint = null;
                                        this.m_aEventSinkHelpers = null;
                                    }
                                    break;
                                }
                                index++;
                            }
                            while (index < count);
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(this);
                }
            }
        }

        public event _DFramerCtlEvents_OnPrintPreviewExitEventHandler OnPrintPreviewExit
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                Monitor.Enter(this);
                try
                {
                    if (this.m_ConnectionPoint == null)
                    {
                        this.Init();
                    }
                    _DFramerCtlEvents_SinkHelper helper = new _DFramerCtlEvents_SinkHelper();
                    int m_dwCookie = 0;
                    this.m_ConnectionPoint.Advise(helper, out m_dwCookie);
                    helper.m_dwCookie = m_dwCookie;
                    // Only this field is set, so the helper ignores every other event the control
                    // sends it.
                    helper.m_OnPrintPreviewExitDelegate = value;
                    this.m_aEventSinkHelpers.Add(helper);
                }
                finally
                {
                    Monitor.Exit(this);
                }
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                Monitor.Enter(this);
                try
                {
                    if (this.m_aEventSinkHelpers != null)
                    {
                        int count = this.m_aEventSinkHelpers.Count;
                        int index = 0;
                        if (0 < count)
                        {
                            do
                            {
                                _DFramerCtlEvents_SinkHelper helper = (_DFramerCtlEvents_SinkHelper) this.m_aEventSinkHelpers[index];
                                if (helper.m_OnPrintPreviewExitDelegate == null)
                                {
                                    index++;
                                    continue;
                                }
                                if (helper.m_OnPrintPreviewExitDelegate.Equals(value))
                                {
                                    this.m_aEventSinkHelpers.RemoveAt(index);
                                    this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                    // Example: a single print-preview helper on its own gives
                                    // count 1, so removing it also releases the connection point.
                                    if (count <= 1)
                                    {
                                        Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                        this.m_ConnectionPoint = null;
                                        this.m_aEventSinkHelpers = null;
                                    }
                                    break;
                                }
                                index++;
                            }
                            while (index < count);
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(this);
                }
            }
        }

        public event _DFramerCtlEvents_OnSaveCompletedEventHandler OnSaveCompleted
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                Monitor.Enter(this);
                try
                {
                    if (this.m_ConnectionPoint == null)
                    {
                        this.Init();
                    }
                    _DFramerCtlEvents_SinkHelper helper = new _DFramerCtlEvents_SinkHelper();
                    int m_dwCookie = 0;
                    this.m_ConnectionPoint.Advise(helper, out m_dwCookie);
                    helper.m_dwCookie = m_dwCookie;
                    // Last of the eight add accessors; all of them follow the same order of lock,
                    // Init, Advise, assign and add.
                    helper.m_OnSaveCompletedDelegate = value;
                    this.m_aEventSinkHelpers.Add(helper);
                }
                finally
                {
                    Monitor.Exit(this);
                }
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                Monitor.Enter(this);
                try
                {
                    if (this.m_aEventSinkHelpers != null)
                    {
                        int count = this.m_aEventSinkHelpers.Count;
                        int index = 0;
                        if (0 < count)
                        {
                            do
                            {
                                _DFramerCtlEvents_SinkHelper helper = (_DFramerCtlEvents_SinkHelper) this.m_aEventSinkHelpers[index];
                                if (helper.m_OnSaveCompletedDelegate == null)
                                {
                                    index++;
                                    continue;
                                }
                                // Matches only helpers holding a save-completed delegate equal to
                                // value.
                                if (helper.m_OnSaveCompletedDelegate.Equals(value))
                                {
                                    this.m_aEventSinkHelpers.RemoveAt(index);
                                    this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                    if (count <= 1)
                                    {
                                        // Drops this provider's reference to the COM connection
                                        // point.
                                        Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                        this.m_ConnectionPoint = null;
                                        this.m_aEventSinkHelpers = null;
                                    }
                                    break;
                                }
                                index++;
                            }
                            while (index < count);
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Unadvises every sink still connected and releases the connection point, when the
        /// provider is disposed or, failing that, collected.
        /// </summary>
        ~_DFramerCtlEvents_EventProvider()
        {
            this.UnadviseAll();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            // Unadvises everything, then tells the GC the finalizer no longer needs to run; a
            // second Dispose finds m_ConnectionPoint null and does nothing.
            this.UnadviseAll();
            GC.SuppressFinalize(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UnadviseAll()
        {
            // Takes the same lock as the accessors, so cleanup never overlaps an add or remove.
            Monitor.Enter(this);
            // Any exception from Unadvise or ReleaseComObject is caught and discarded, so Dispose
            // and the finalizer return normally, and finally still releases the lock.
            try
            {
                // A null connection point means no sinks are advised, so cleanup has nothing to
                // do.
                if (this.m_ConnectionPoint != null)
                {
                    // Each remaining helper is disconnected by its cookie before the connection
                    // point itself is released.
                    foreach (_DFramerCtlEvents_SinkHelper helper in this.m_aEventSinkHelpers)
                    {
                        this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                    }
                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                    this.m_ConnectionPoint = null;
                    this.m_aEventSinkHelpers = null;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Called only from add accessors, while the lock is held and m_ConnectionPoint is null;
        /// finds the connection point and starts an empty helper list.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Init()
        {
            IConnectionPoint point = null;
            // Builds the interface ID to look up from a fixed 16-byte array, in the byte order the
            // Guid(byte[]) constructor expects.
            Guid guid = new Guid(new byte[] { 0x85, 1, 70, 0, 0x5e, 0x9e, 0xd5, 0x11, 0xb7, 200, 0xb8, 0x26, 0x90, 0x41, 0xdd, 0x57 });
            // FindConnectionPoint looks the ID up in the container; if it throws, the fields stay
            // unset and the calling add fails before advising.
            this.m_ConnectionPointContainer.FindConnectionPoint(ref guid, out point);
            this.m_ConnectionPoint = point;
            // A new list is created on every Init, because the old one was set to null when the
            // connection point was released.
            this.m_aEventSinkHelpers = new ArrayList();
        }
    }
}
