/*
 * Static log4net wrapper. The static constructor loads configuration from a file under
 * RegistryHelper.MOMInstallDir and fetches the logger named U8API once. WriteLog writes each
 * message at Debug level and swallows any exception from that call, so a logging failure does not
 * reach the caller.
 */
using System.IO;
using log4net;
using SelsaRo.AIF.MOM.Common;
using log4net.Config;

namespace UFIDA.U8.U8APIFramework
{
    /// <summary>U8 API日志类.</summary>
    public class U8APILogger
    {
        /// <summary>日志记录器.</summary>
        private static ILog _logger;

        static U8APILogger()
        {
            string sLog4netConfigFile = RegistryHelper.MOMInstallDir + @"\U8APIFramework\UFIDA.U8.U8APIFramework.dll.config";
            //先创建配置文件对象
            FileInfo configFile = new FileInfo(sLog4netConfigFile);

            //配置log4net信息
            XmlConfigurator.Configure(configFile);

            // Runs after configuration has been loaded, so the logger picks up the levels and
            // appenders from that file.
            _logger = LogManager.GetLogger("U8API");
        }

        /// <summary>日志记录器</summary>
        public static ILog Logger
        {
            get
            {
                return _logger;
            }
        }

        public static void WriteLog(string info)
        {
            try
            {
                _logger.Debug(info);
            }
            catch
            { }
        }

    }
}
