// Stand-in for QFSW's Quantum Console (QFSW.QC), written from src/: the game only names the namespace in using
// directives, so it holds just the console's command attribute, which does nothing here.
using System;

namespace QFSW.QC
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public sealed class CommandAttribute : Attribute
    {
    }
}
