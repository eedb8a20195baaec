using System;
using System.Collections.Generic;

using Microsoft.DirectX.Direct3D;

namespace FractalTerrainDemo {
    /// <summary>
    /// Holds a set of functions to be applied to a DX device and
    /// handles functions with the same name.
    /// The functions ofSmartFunctor are called subsequently in the apply() method
    /// in the same order in which they were appended
    /// </summary>
    public class SmartFunctor {
        private List<FSetup> funcs;
        private Dictionary<string, FSetup> register;

        public SmartFunctor() {
            funcs = new List<FSetup>();
            register = new Dictionary<string, FSetup>(); // to handle functions with same name
        }
        public void append_function(string name, FSetup f) {
            // Appending a name that already exists moves that function to the end of the order.
            remove_function(name); // remove previously added functions of the same name

            funcs.Add(f);
            register[name] = f;
        }
        // remove a function of the name
        public bool remove_function(string name) {
            // The name leaves register with its list entry, so a later replace_function appends.
            FSetup f;
            return register.TryGetValue(name, out f) && register.Remove(name) && funcs.Remove(f);
        }

        // replace a funtion of this name, if the method is already registered,
        // otherwise append the function like append_function
        // NOTE: this method asumes that names are unique across different functions.
        // they are with respect to the structure of the Mesh.setup
        public void replace_function(string name, FSetup f) {
            if (register.ContainsKey(name)) {
                // The replacement keeps the original position in the apply order.
                int i = funcs.IndexOf(register[name]);
                funcs[i] = f;
                register[name] = f;
            } else { // append
                append_function(name, f);
            }
        }

        /// <summary>
        /// Functions run in list order; a later function overrides state set by an earlier one.
        /// </summary>
        public void apply(Device device) {
            foreach (FSetup f in funcs) {
                f(device);
            }
        }
    }
}
