/*
 * Starts processes with a single command-line string built from an argument array, and logs the
 * path, arguments and result. LaunchApp targets an executable in the current process's folder.
 */
using QECommon;
using QEDebug;
using QEMISC;

namespace QEService
{
    public static class AppLauncher
    {
        public static Action? AppLaunched;

        public static bool LaunchApp( string[] args, bool bShow = true )
        {
            return Launch( System.IO.Path.Combine( UtilPath.GetCurrentProcessFolder(), "QuantumEngine.exe" ), args, bShow );
        }

        /// <summary>
        /// Each argument is quoted and they are joined by single spaces, with the trailing space
        /// removed. An empty array yields an empty argument string.
        /// </summary>
        public static bool Launch( string path, string[] args, bool bShow )
        {
            string strArgs = string.Empty;
            foreach ( string arg in args )
            {
                strArgs += QuoteArg( arg ) + " ";
            }
            if ( strArgs.Length > 0 )
            {
                strArgs = strArgs.Remove( strArgs.Length - 1 );
            }
            bool bSuccess = ProcessLauncher.Launch( path, strArgs, bShow );
            Log.Info( $"[Launch] Path={path}, Args={strArgs}, Show={bShow}, Ret={bSuccess}" );
            return bSuccess;
        }

        /// <summary>
        /// Applies the Windows command-line escaping rules. A run of backslashes is doubled only
        /// when it precedes a quote or the closing quote. For example, a\"b becomes "a\\\"b", and
        /// C:\dir\ becomes "C:\dir\\".
        /// </summary>
        private static string QuoteArg( string arg )
        {
            var sb = new System.Text.StringBuilder();
            sb.Append( '\"' );
            int backslashes = 0;
            foreach ( char c in arg )
            {
                if ( c == '\\' )
                {
                    backslashes++;
                    continue;
                }
                if ( c == '\"' )
                {
                    sb.Append( '\\', backslashes * 2 + 1 );
                }
                else
                {
                    sb.Append( '\\', backslashes );
                }
                sb.Append( c );
                backslashes = 0;
            }
            sb.Append( '\\', backslashes * 2 );
            sb.Append( '\"' );
            return sb.ToString();
        }
    }
}
