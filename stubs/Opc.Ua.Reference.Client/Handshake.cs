// Replacement of the PLC client wrapper library (outside code): the handshake bits and the PLC- and
// PC-initiated handshake sequences. The owner fills handshakeValue from the PLC's read-back (RealTime);
// the handshakes write the PC bits through their group.
using System.Collections.Generic;
using System.Linq;
using Opc.Ua.Reference.Client.Device;
using Opc.Ua.Reference.Client.Event;
using Opc.Ua.Reference.Client.Event.ReceiveEvent;

namespace Opc.Ua.Reference.Client.Handshake
{
    /// <summary>ValueChange(index, value) fires only on a real change: 0 SinglePoint, 1 Start, 2 Request,
    /// 3 Receive, 4 Complete.</summary>
    public class HandshakeValue
    {
        readonly bool[] bits = new bool[5];

        public event HandshakeValueChangeEventHandler ValueChange;

        void Set(int i, bool v)
        {
            if (bits[i] == v) return;
            bits[i] = v;
            ValueChange?.Invoke(i, v);
        }

        public bool SinglePoint { get => bits[0]; set => Set(0, value); }
        public bool Start { get => bits[1]; set => Set(1, value); }
        public bool Request { get => bits[2]; set => Set(2, value); }
        public bool Receive { get => bits[3]; set => Set(3, value); }
        public bool Complete { get => bits[4]; set => Set(4, value); }
    }

    public interface IPLCRepuestHandshake
    {
        HandshakeValue handshakeValue { get; }
        event DeviceActionEventArgs DeviceActionComplete;
        event DeviceActionEventArgs ReceiveONComplete;
        event DeviceActionEventArgs RequestOFFComplete;
        event DeviceActionEventArgs ReceiveOFFComplete;
        void ReceiveCompleteON();
        void GetRequestOFF();
        void ReceiveCompleteOFF();
    }

    /// <summary>PLC-initiated call. Start and Request ON → DeviceActionComplete; ReceiveCompleteON writes the
    /// group's items (the PC Receive bit) ON → ReceiveONComplete; GetRequestOFF → RequestOFFComplete once
    /// Request is OFF; ReceiveCompleteOFF writes them OFF → ReceiveOFFComplete, and the next call may start.</summary>
    public class PLCRepuestHandshake : IPLCRepuestHandshake
    {
        readonly IOpcuaGroup group;
        bool called, waitOff;

        public HandshakeValue handshakeValue { get; } = new HandshakeValue();
        public event DeviceActionEventArgs DeviceActionComplete;
        public event DeviceActionEventArgs ReceiveONComplete;
        public event DeviceActionEventArgs RequestOFFComplete;
        public event DeviceActionEventArgs ReceiveOFFComplete;

        public PLCRepuestHandshake(IOpcuaSession session, Group group)
        {
            this.group = session.CreateGroup(group?.Items ?? new List<Item>(), group?.Name);
            this.group.AsyncWriteComplete += (items, on) =>
            {
                if (items.Any(i => !i.ResultID)) return;
                if ((bool)on)
                {
                    ReceiveONComplete?.Invoke(handshakeValue, 0);
                    return;
                }
                called = false;
                ReceiveOFFComplete?.Invoke(handshakeValue, 0);
                Step();
            };
            handshakeValue.ValueChange += (i, v) => Step();
        }

        void Step()
        {
            if (!called && handshakeValue.Start && handshakeValue.Request)
            {
                called = true;
                DeviceActionComplete?.Invoke(handshakeValue, 0);
            }
            else if (waitOff && !handshakeValue.Request)
            {
                waitOff = false;
                RequestOFFComplete?.Invoke(handshakeValue, 0);
            }
        }

        public void ReceiveCompleteON() => group.WriteAll(true);

        public void GetRequestOFF()
        {
            waitOff = true;
            Step();
        }

        public void ReceiveCompleteOFF() => group.WriteAll(false);
    }

    public class ZJPLCRepuestHandshake : PLCRepuestHandshake
    {
        public ZJPLCRepuestHandshake(IOpcuaSession session, Group group) : base(session, group) { }
    }

    public interface IPCRequestHandshake
    {
        HandshakeValue handshakeValue { get; }
        event DeviceActionEventArgs DeviceActionComplete;
        void DeviceAction(int requestHandle);
    }

    /// <summary>PC-initiated command. DeviceAction writes the items (the PC Request bit) ON; once the PLC shows
    /// Receive and Complete they are written OFF, then DeviceActionComplete(handshakeValue, requestHandle).</summary>
    public class PCRequestHandshake : IPCRequestHandshake
    {
        readonly IOpcuaGroup group;
        bool waiting;
        object handle;

        public HandshakeValue handshakeValue { get; } = new HandshakeValue();
        public event DeviceActionEventArgs DeviceActionComplete;

        public PCRequestHandshake(IOpcuaSession session, List<Item> items, string name)
        {
            group = session.CreateGroup(items, name);
            group.AsyncWriteComplete += (items2, on) =>
            {
                if (!(bool)on && items2.All(i => i.ResultID)) DeviceActionComplete?.Invoke(handshakeValue, handle);
            };
            handshakeValue.ValueChange += (i, v) =>
            {
                if (!waiting || !handshakeValue.Receive || !handshakeValue.Complete) return;
                waiting = false;
                group.WriteAll(false);
            };
        }

        public void DeviceAction(int requestHandle)
        {
            handle = requestHandle;
            waiting = true;
            group.WriteAll(true);
        }
    }

    public class ZJPCRequestHandshake : PCRequestHandshake
    {
        public ZJPCRequestHandshake(IOpcuaSession session, List<Item> items, string name) : base(session, items, name) { }
    }

    static class GroupWrite
    {
        /// <summary>Writes every item of the group as on; the handle tells the completion ON from OFF.</summary>
        internal static void WriteAll(this IOpcuaGroup group, bool on)
        {
            group.Items.ForEach(i => i.Value = on);
            group.AsyncWrite(group.Items.ToArray(), on);
        }
    }
}
