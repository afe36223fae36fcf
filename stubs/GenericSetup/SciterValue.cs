// Stand-in for the H2OSciter wrapper's script value: a string, or a callback into the page.
using System;

namespace H2OSciter
{
    /// <summary>
    /// A value passed between the pages' script and .NET.
    /// </summary>
    public class SciterValue
    {
        private readonly string _text;
        private readonly Action<SciterValue> _function;

        public SciterValue(string text)
        {
            _text = text;
        }

        /// <summary>
        /// A script function, made by the host, that hands its argument to the page.
        /// </summary>
        internal SciterValue(Action<SciterValue> function)
        {
            _function = function;
        }

        /// <summary>
        /// Calls the script function with the argument.
        /// </summary>
        public void Call(SciterValue argument)
        {
            _function(argument);
        }

        public override string ToString()
        {
            return _text;
        }
    }
}
