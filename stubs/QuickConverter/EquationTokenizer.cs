// Stand-in written for this project that replaces the unserved QuickConverter package. It only
// records the namespaces registered for converter expressions; it does not parse or evaluate
// any expression.
namespace QuickConverter {
    using System;
    using System.Collections.Generic;

    public static class EquationTokenizer {
        private static readonly HashSet<string> namespaces = new HashSet<string>();

        public static void AddNamespace(Type type) {
            namespaces.Add(type.Namespace);
        }
    }
}
