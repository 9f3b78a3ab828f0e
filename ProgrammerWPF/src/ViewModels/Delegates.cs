/*
 * Delegate types view models use to write log messages and to obtain programmer arguments.
 */
using System.Runtime.CompilerServices;

using CubeProgrammer.Core;

using static ProgrammerWPF.UserControls.LogBox;

namespace ProgrammerWPF.ViewModels
{
    internal delegate void OnLog(string msg, Level level = Level.Trace, bool isNewLine = true);
    internal delegate ProgrammerArgs GetProgrammerArgs();

}
