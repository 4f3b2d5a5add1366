// Stand-in for the host program that loads this plug-in: only the members the plug-in calls or implements.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net.NetworkInformation;
using ValviVik.ATR.MachineManagement.Hardware;

namespace ValviVik.ATR.Hardware
{
    public interface ISettingsHelper
    {
        ApplicationSettingsBase GetDefaultSettings(Type machineType);
        ApplicationSettingsBase GetCribSettings(int crib, Type machineType);
        bool IsBrowsable(string propertyName);
        bool IsMasked(string propertyName);
        IEnumerable<string> GetAllCategories();
        string GetCategory(string propertyName);
        bool IsVisibleCentrally(string propertyName);
        bool IsReadOnly(string propertyName);
        int? GetCribType();
    }

    public interface IProvideSettingsChoices
    {
        IEnumerable<SettingChoice> GetChoices(string propertyName);
    }

    public class SettingChoice
    {
        public object Value { get; set; }
        public string ValueDisplay { get; set; }
    }

    public class MachineManager
    {
        private static readonly MachineManager _globalManager = new MachineManager();

        public static MachineManager GlobalManager
        {
            get { return _globalManager; }
        }

        public static void OnDebugLogEvent(object sender, string message)
        {
            Console.WriteLine(string.Format("{0:HH:mm:ss.fff} {1}: {2}", DateTime.Now, sender, message));
        }

        public static void OnLogEvent(object sender, string format, params object[] args)
        {
            OnDebugLogEvent(sender, string.Format(format, args));
        }

        /// <summary>Round-trip time in ms, or -1 when there is no reply.</summary>
        public static int PingIp(string ip)
        {
            try
            {
                using (var ping = new Ping())
                {
                    var reply = ping.Send(ip, 1000);
                    return reply.Status == IPStatus.Success ? (int)reply.RoundtripTime : -1;
                }
            }
            catch
            {
                return -1;
            }
        }

        public void OnMachineError(string message, Exception error)
        {
            OnDebugLogEvent(this, string.Format("{0}: {1}", message, error.Message));
        }

        /// <summary>This host has no port.</summary>
        public bool HavePort()
        {
            return false;
        }
    }

    public static class RogueTagReader
    {
        public static void RogueReport(IRFIDTagReader reader, List<RFIDTagInfo> tags)
        {
            MachineManager.OnDebugLogEvent(reader, string.Format("ROGUE READER {0}: {1} TAGS", reader.IpAddress, tags.Count));
            foreach (var tag in tags)
            {
                MachineManager.OnDebugLogEvent(reader, string.Format("ROGUE TAG {0}", tag.TagNumber));
            }
        }
    }
}
