// A replacement of the IronPython 1 hosting class PythonEngine, handing on to IronPython 3.4.2.
using System.Collections.Generic;
using System.IO;
using System.Text;

using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;

namespace IronPython.Hosting {
    public class PythonEngine {
        private ScriptRuntime m_runtime = Python.CreateRuntime();
        private ScriptScope m_scope;
        private IDictionary<string, object> m_globals = new Dictionary<string, object>();

        /// <summary>
        /// The dictionary behind the global scope the statements run in.
        /// </summary>
        public IDictionary<string, object> Globals {
            get { return m_globals; }
        }

        public void SetStandardOutput(Stream stream) {
            m_runtime.IO.SetOutput(stream, Encoding.Default);
        }

        /// <summary>
        /// Runs one statement as interactive input: an expression's value is echoed, and a Python
        /// error is thrown to the caller.
        /// </summary>
        public void ExecuteToConsole(string text) {
            // Python starts on first use: its sys.stdout keeps the encoding of the output set then.
            if (m_scope == null) {
                m_scope = m_runtime.GetEngine("py").CreateScope(m_globals);
            }
            m_scope.Engine.CreateScriptSourceFromString(text, SourceCodeKind.InteractiveCode).Execute(m_scope);
        }
    }
}
