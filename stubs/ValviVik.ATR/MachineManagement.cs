// Stand-in for the host program that loads this plug-in: only the members the plug-in calls or implements.
using System;
using System.Collections.Generic;

namespace ValviVik.ATR.MachineManagement
{
    [AttributeUsage(AttributeTargets.Class)]
    public class FriendlyNameAttribute : Attribute
    {
        public FriendlyNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}

namespace ValviVik.ATR.MachineManagement.Hardware
{
    public interface IRFIDTagReader
    {
        event Action<IRFIDTagReader, List<RFIDTagInfo>> TagListChanged;
        event EventHandler<TagReaderEventArgs> ReaderEvent;
        event EventHandler<DomesticTagRequestEventArgs> DomesticTagRequest;
        bool Initialize();
        void StartHarvesting();
        void StopHarvesting();
        void SuspendHarvesting();
        void ResumeHarvesting();
        void PurgeTags();
        string ReaderName { get; set; }
        string IpAddress { get; set; }
        void SetTransmitPower(int value);
        int GetTransmitPower();
        bool InitializeLPR(Func<DateTime> timeGetter);
        bool GetReaderInfo(out string info);
        void DisposeLPR();
        bool ReaderOk { get; set; }
    }

    public interface IPortNumber
    {
        int Port { get; set; }
    }

    public class RFIDTagInfo
    {
        public RFIDTagInfo(string tagNumber)
        {
            TagNumber = tagNumber;
        }

        public string TagNumber { get; private set; }
        public DateTime FirstSeen { get; set; }
        public DateTime LastSeen { get; set; }
        public int LastAntenna { get; set; }
        public int Antenna1 { get; set; }
        public int Antenna2 { get; set; }
        public int Antenna3 { get; set; }
        public int Antenna4 { get; set; }
    }

    public class TagReaderEventArgs : EventArgs
    {
    }

    public class DomesticTagRequestEventArgs : EventArgs
    {
    }
}
