using System;
using System.Diagnostics;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Configuration;

namespace ZALRELIN.Device.Android
{
    /// <summary>
    /// Android 日志类
    /// </summary>
    public static class AndroidLoger
    {
        private static bool m_SessionLogged;
        /// <summary>
        /// 0 means no limit; any positive value caps the characters written for Send and Recv
        /// packets.
        /// </summary>
        private static int m_MaxLogLength = 1024;
        static AndroidLoger()
        {
            m_MaxLogLength = 1024;
            m_SessionLogged = ZalrelinConfig.AppConfig.Logger.SessionLog;
            if (m_SessionLogged)
            {
                m_MaxLogLength = 0;//No Limit
            }
        }

        /// <summary>
        /// 保存会话日志
        /// </summary>
        public static void PacketLog(string value, PacketDirection dir)
        {
            // AutoFlush is off while the prefix, body and newline go out as separate writes, then
            // restored to the caller's setting.
            bool orgState = Trace.AutoFlush;
            Trace.AutoFlush = false;
            switch (dir)
            {
                case PacketDirection.Send:
                    Trace.Write("S: ");
                    {
                        //最多输出1024个字符
                        string s;
                        // With the limit at 1024, a 3000-character packet logs its first 1024
                        // characters; with 0 the check is skipped.
                        if (value.Length > m_MaxLogLength && m_MaxLogLength > 0)
                        {
                            s = value.Substring(0, m_MaxLogLength);
                        }
                        else
                        {
                            s = value;
                        }
                        Trace.Write(s);
                    }
                    Trace.Write(Environment.NewLine);
                    break;
                case PacketDirection.Recv:
                    Trace.Write("R: ");
                    {
                        //最多输出1024个字符
                        string s;
                        if (value.Length > m_MaxLogLength && m_MaxLogLength > 0)
                        {
                            s = value.Substring(0, m_MaxLogLength);
                        }
                        else
                        {
                            s = value;
                        }
                        Trace.Write(s);
                    }
                    Trace.Write(Environment.NewLine);
                    break;
                case PacketDirection.Error:
                    // Error and Info text is written in full, without the length limit.
                    Trace.WriteLine("E: " + value);
                    break;
                case PacketDirection.Info:
                    Trace.WriteLine("I: " + value);
                    break;
                default:
                    break;
            }
            Trace.AutoFlush = orgState;
        }

        /// <summary>
        /// Action日志
        /// </summary>
        public static void ActionLog(string value)
        {
            // Written unchanged, with no prefix or limit.
            Trace.WriteLine(value);
        }

    }
}
