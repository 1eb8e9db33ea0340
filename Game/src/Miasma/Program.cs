using System;
using System.Linq;

using System.Diagnostics;

namespace Miasma
{
#if WINDOWS || LINUX
    /// <summary>
    /// The main class.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            TALDEVANLogger.Init();
            Run<MiasmaGame>();
        }

        public static void Run<T>() where T : Microsoft.Xna.Framework.Game, new()
        {
            if (Debugger.IsAttached)
            {
                TALDEVANLogger.Log(LogType.Info, "Debugger is attached");
                using (T game = new T())
                {
                    game.Run();
                }
            }
            else
            {
                try
                {
#if !DEBUG
                    TALDEVANLogger.Log(LogType.Error, "WARNING: Game compiled in Release mode with the debugger NOT attached. Exceptions will be caught.");
#endif
                    using (T game = new T())
                        game.Run();
                }
                catch (Exception e)
                {
                    TALDEVANLogger.Log(LogType.Error, "Caught exception " + e.Message + 
                        " with callstack " + e.StackTrace +
                        " from MiasmaGame, attempting to show exception.");
                    using (ExceptionGame ex_game = new ExceptionGame(e))
                    {
                        ex_game.Run();
                    }
                }
            }
        }
    }
#endif
}
