// A replacement of the IronPython 1 hosting class PythonEngine, handing on to IronPython 3.4.2.
using System.Collections.Generic;
using System.IO;
using System.Text;

using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;

namespace IronPython.Hosting {
    public class PythonEngine {
        private ScriptEngine m_engine = Python.CreateEngine();
        private ScriptScope m_scope;
        private IDictionary<string, object> m_globals = new Dictionary<string, object>();

        public PythonEngine() {
            m_scope = m_engine.CreateScope(m_globals);
        }

        /// <summary>
        /// The dictionary behind the global scope the statements run in.
        /// </summary>
        public IDictionary<string, object> Globals {
            get { return m_globals; }
        }

        public void SetStandardOutput(Stream stream) {
            m_engine.Runtime.IO.SetOutput(stream, Encoding.Default);
        }

        /// <summary>
        /// Runs one statement as interactive input: an expression's value is echoed, and a Python
        /// error is thrown to the caller.
        /// </summary>
        public void ExecuteToConsole(string text) {
            m_engine.CreateScriptSourceFromString(text, SourceCodeKind.InteractiveCode).Execute(m_scope);
        }
    }
}
