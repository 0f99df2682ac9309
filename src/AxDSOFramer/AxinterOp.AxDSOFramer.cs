/*
 * Turns the DSOFramer control's COM event calls into .NET events on an AxFramerControl.
 * AxFramerControlEventMulticaster implements the _DFramerCtlEvents sink interface. For each call
 * it wraps the arguments in one of the small argument classes, or in a plain EventArgs when there
 * are none. It then passes that object to the matching Raise method on the parent control, giving
 * the parent itself as sender. For the three events with a ref cancel flag, the flag is loaded
 * into the argument object before the handlers run and copied back afterwards, so a handler that
 * sets cancel reaches the COM caller.
 */
namespace AxDSOFramer
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Carries the document about to close and a cancel flag that handlers may change; the
    /// multicaster reads cancel back after raising the event.
    /// </summary>
    public class _DFramerCtlEvents_BeforeDocumentClosedEvent
    {
        public bool cancel;
        public object document;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public _DFramerCtlEvents_BeforeDocumentClosedEvent(object document, bool cancel)
        {
            this.document = document;
            this.cancel = cancel;
        }
    }

    /// <summary>
    /// Same shape as the close event, plus the save location string as the control passes it.
    /// </summary>
    public class _DFramerCtlEvents_BeforeDocumentSavedEvent
    {
        public bool cancel;
        public object document;
        public string location;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public _DFramerCtlEvents_BeforeDocumentSavedEvent(object document, string location, bool cancel)
        {
            this.document = document;
            this.location = location;
            this.cancel = cancel;
        }
    }

    public class _DFramerCtlEvents_OnActivationChangeEvent
    {
        public bool fGoingActive;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public _DFramerCtlEvents_OnActivationChangeEvent(bool fGoingActive)
        {
            this.fGoingActive = fGoingActive;
        }
    }

    public class _DFramerCtlEvents_OnDocumentOpenedEvent
    {
        public string file;
        public object document;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public _DFramerCtlEvents_OnDocumentOpenedEvent(string file, object document)
        {
            this.file = file;
            this.document = document;
        }
    }

    /// <summary>
    /// item says which file command the control is about to run; cancel starts at the caller's
    /// value and is written back after handlers run.
    /// </summary>
    public class _DFramerCtlEvents_OnFileCommandEvent
    {
        public bool cancel;
        public DSOFramer.dsoFileCommandType item;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public _DFramerCtlEvents_OnFileCommandEvent(DSOFramer.dsoFileCommandType item, bool cancel)
        {
            this.item = item;
            this.cancel = cancel;
        }
    }

    public class _DFramerCtlEvents_OnSaveCompletedEvent
    {
        public object document;
        public string docName;
        public string fullFileLocation;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public _DFramerCtlEvents_OnSaveCompletedEvent(object document, string docName, string fullFileLocation)
        {
            this.document = document;
            this.docName = docName;
            this.fullFileLocation = fullFileLocation;
        }
    }

    /// <summary>
    /// ClassInterfaceType.None means COM clients reach this object only through the
    /// _DFramerCtlEvents interface it implements.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class AxFramerControlEventMulticaster : DSOFramer._DFramerCtlEvents
    {
        /// <summary>
        /// Control that receives every forwarded event; set once in the constructor and also used
        /// as the sender argument.
        /// </summary>
        private AxFramerControl parent;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AxFramerControlEventMulticaster(AxFramerControl parent)
        {
            this.parent = parent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void OnActivationChange(bool fGoingActive)
        {
            _DFramerCtlEvents_OnActivationChangeEvent e = new _DFramerCtlEvents_OnActivationChangeEvent(fGoingActive);
            this.parent.RaiseOnOnActivationChange(this.parent, e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void BeforeDocumentClosed(object document, ref bool cancel)
        {
            _DFramerCtlEvents_BeforeDocumentClosedEvent e = new _DFramerCtlEvents_BeforeDocumentClosedEvent(document, cancel);
            this.parent.RaiseOnBeforeDocumentClosed(this.parent, e);
            // Writes the handlers' final choice back into the COM ref argument; without this step,
            // setting e.cancel would have no effect on the close.
            cancel = e.cancel;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void BeforeDocumentSaved(object document, string location, ref bool cancel)
        {
            _DFramerCtlEvents_BeforeDocumentSavedEvent e = new _DFramerCtlEvents_BeforeDocumentSavedEvent(document, location, cancel);
            this.parent.RaiseOnBeforeDocumentSaved(this.parent, e);
            // Same copy-back for saves: if the caller passed false and a handler sets e.cancel to
            // true, the control receives true.
            cancel = e.cancel;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void OnDocumentClosed()
        {
            // This event has no payload, so an empty EventArgs is raised.
            EventArgs e = new EventArgs();
            this.parent.RaiseOnOnDocumentClosed(this.parent, e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void OnDocumentOpened(string file, object document)
        {
            _DFramerCtlEvents_OnDocumentOpenedEvent e = new _DFramerCtlEvents_OnDocumentOpenedEvent(file, document);
            this.parent.RaiseOnOnDocumentOpened(this.parent, e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void OnFileCommand(DSOFramer.dsoFileCommandType item, ref bool cancel)
        {
            _DFramerCtlEvents_OnFileCommandEvent e = new _DFramerCtlEvents_OnFileCommandEvent(item, cancel);
            this.parent.RaiseOnOnFileCommand(this.parent, e);
            // Copy-back for file commands, which lets handlers veto the command.
            cancel = e.cancel;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void OnPrintPreviewExit()
        {
            EventArgs e = new EventArgs();
            this.parent.RaiseOnOnPrintPreviewExit(this.parent, e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void OnSaveCompleted(object document, string docName, string fullFileLocation)
        {
            _DFramerCtlEvents_OnSaveCompletedEvent e = new _DFramerCtlEvents_OnSaveCompletedEvent(document, docName, fullFileLocation);
            this.parent.RaiseOnOnSaveCompleted(this.parent, e);
        }
    }
}
