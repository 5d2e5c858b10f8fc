/*
 * Turns the public methods of a concrete scripter that carry the DebugButton attribute into a list
 * of handlers, built once in the constructor. DebugService later reads Scripts and creates one
 * menu entry per handler. Those methods can open a debug menu through the injected view.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using SYBEVAN.DependencyInjection;

namespace Source.Core.Debugging
{
    public class DebugScript
    {
        public DebugScriptHandler Handler;
    }

    public abstract class DebugScripter
    {
        private List<DebugScript> _scripts;

        private IDebugView _view;

        public DebugScripter()
        {
            _scripts = new List<DebugScript>();

            // GetMethods with no flags returns only public methods, including inherited ones, so a
            // tagged non-public method is never picked up.
            var methods = this.GetType().GetMethods();

            for (int i = 0; i < methods.Length; ++i)
            {
                var attributes = methods[i].GetCustomAttributes(typeof(DebugButton), false);

                if(attributes.Length > 0)
                {
                    // A tagged method must match the DebugScriptHandler signature; otherwise
                    // CreateDelegate throws and the scripter cannot be constructed.
                    DebugScriptHandler handler = (DebugScriptHandler)Delegate.CreateDelegate(typeof(DebugScriptHandler), this, methods[i]);

                    _scripts.Add(new DebugScript() { Handler = handler });
                }
            }
        }

        public List<DebugScript> Scripts
        {
            get
            {
                return _scripts;
            }
        }

        [Inject]
        internal IDebugView View
        {
            get { return _view; }
            set { _view = value; }
        }

        protected void OpenMenu(DebugMenu menu)
        {
            if(_view != null)
            {
                _view.ShowMenu(menu);
            }
        }
    }
}
