/*
 * Wraps a log4net logger created for a given type. The constructor loads log4net.config from the
 * application base folder. Info, Debug and Error all pass a one-letter level code to Log. Log adds
 * the tag prefix and sends the text to the matching log4net method.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace PritaLia.Common
{
    public class LogUtil
    {
        //使用的log模块为 log4net

        #region 使用log4net log日志

        private log4net.ILog _log4net;

        /// <summary>
        /// 日志开关
        /// </summary>
        public readonly bool IsOpen = true;

        public LogUtil(Type type)
        {
            _log4net = log4net.LogManager.GetLogger(type);
            //加载 log4net 配置
            try
            {
                // Any exception while loading the config is swallowed, so construction still
                // succeeds without it.
                log4net.Config.XmlConfigurator.Configure(new FileInfo(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "log4net.config"));
            }
            catch (Exception)
            {

            }

        }

        //简化为1个字母；便于检查日志

        public void Info(string tag, string msg)
        {
            Log("i", tag, msg);
        }

        public void Debug(string tag, string msg)
        {
            Log("d", tag, msg);
        }

        public void Error(string tag, string msg)
        {
            Log("e", tag, msg);
        }

        #endregion

        //log统一到此函数
        public void Log(string type, string tag, string msg)
        {
            if (_log4net == null)
            {
                return;
            }
            if (!IsOpen) //日志开关是否打开
            {
                return;
            }
            // A non-empty tag is prefixed with " => ", so tag "Net" and msg "up" give "Net => up".
            // A null or empty tag leaves msg unchanged.
            string txt = (!string.IsNullOrEmpty(tag) ? tag + " => " : "") + msg;

            // "e" maps to Error and "d" to Debug. Any other code, including unknown ones, is
            // logged as Info.
            if (type.Equals("e"))
            {
                _log4net.Error(txt);
            }
            else if (type.Equals("d"))
            {
                _log4net.Debug(txt);
            }
            else
            {
                _log4net.Info(txt);
            }
        }


    }



}
