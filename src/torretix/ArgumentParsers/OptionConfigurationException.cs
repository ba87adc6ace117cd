/*
 * Exception type whose only constructor passes its message straight to the base Exception.
 */
using System;

namespace Zenranix.TorreTix
{
    internal class OptionConfigurationException : Exception
    {
        public OptionConfigurationException(string message) : base(message)
        { }
    }
}
