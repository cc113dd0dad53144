/*
 * Shared device link for the scale and mixer classes. The constructor picks a ZJ or OPC UA session
 * and starts it; on each connect completion, write groups are rebuilt for every configured group
 * and subscriptions are opened for the Signal group plus the caller's read groups. Incoming values
 * pass through Receive: ordinary groups go to onValue, while Signal points are edge-detected, so
 * onSignal fires once per false-to-true change after an acknowledging write of false. Write and
 * SetProperty are the helpers the owners use to send commands and mirror live values.
 */
using Opc.Ua.Reference.Client;
using Opc.Ua.Reference.Client.Device;
using Opc.Ua.Reference.Client.Event;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ControllerLib.Business.Scales
{
    /// <summary>
    /// 磅秤、胶料秤、密炼机的设备连接：每次连接成功后创建写入组并订阅读取组
    /// 读取组的点位变化交给 onValue（组名, 点位）；Signal 组的上升沿交给 onSignal（点位名），并回写 false 作为应答
    /// </summary>
    internal class PlcConnection
    {
        private readonly Server server;
        private readonly IOpcuaSession session;
        private readonly string[] readGroups;
        private readonly Action<string, Item> onValue;
        private readonly Action<string> onSignal;
        /// <summary>
        /// Replaced as a whole on each connect; until the first connect it is empty, and Write
        /// fails for every group.
        /// </summary>
        private Dictionary<string, IOpcuaGroup> groups = new Dictionary<string, IOpcuaGroup>();
        /// <summary>
        /// Last seen value per Signal point name, read and written only under lock (signals).
        /// </summary>
        private readonly Dictionary<string, bool> signals = new Dictionary<string, bool>();

        public PlcConnection(IOpcuaConfig config, Server server, string[] readGroups, Action<string, Item> onValue, Action<string> onSignal)
        {
            this.server = server;
            this.readGroups = readGroups;
            this.onValue = onValue;
            this.onSignal = onSignal;
            // A ZJ session is used when no server is given or the server uses ZJ communication;
            // otherwise an OPC UA session.
            session = server == null || server.CommType == OPCServerCommTypeEnum.ZJ ? (IOpcuaSession)new ZJSession(config, server) : new OpcuaSession(config, server, "");
            session.ConnectComplete += Session_ConnectComplete;
            session.Create();
        }

        private void Session_ConnectComplete(bool Status)
        {
            try
            {
                groups = server.Groups.ToDictionary(g => g.Name, g => session.CreateGroup(g));
                // Cleared on reconnect, so a point that is still true after reconnecting counts as
                // a new rising edge.
                lock (signals) signals.Clear();
                // The Signal group is always subscribed, even when readGroups does not list it.
                foreach (Group group in server.Groups.Where(g => g.Name == "Signal" || readGroups.Contains(g.Name)))
                {
                    // Each subscription's callback captures its own group, so values are reported
                    // under the group they came from.
                    ItemValuesEventHandler callback = (values, handle) => Receive(group.Name, values);
                    if (server.CommType == OPCServerCommTypeEnum.ZJ)
                        new ZJSubscription(session, group.Items, group.Name, callback);
                    else
                        new OpcuaSubscription(session, group.Items, group.Name, callback);
                }
            }
            catch (Exception ex)
            {
                // A duplicate group name or a failing CreateGroup throws before groups is
                // reassigned, so the previous map remains; the error is only logged.
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.WriteOPC);
            }
        }

        private void Receive(string groupName, Item[] values)
        {
            // Items whose ResultID is false are skipped.
            foreach (Item item in values.Where(v => v.ResultID))
            {
                try
                {
                    if (groupName != "Signal")
                    {
                        onValue(groupName, item);
                        continue;
                    }
                    // Any non-bool value counts as false.
                    bool value = item.Value is bool && (bool)item.Value, rising;
                    lock (signals)
                    {
                        // E.g. no entry or a stored false followed by a new true is a rising edge;
                        // a stored true followed by true is not; a new false only records false.
                        rising = value && !(signals.ContainsKey(item.NodeId) && signals[item.NodeId]);
                        signals[item.NodeId] = value;
                    }
                    if (rising)
                    {
                        // Writes false back to the point as acknowledgement before the handler
                        // runs; the false notification that follows only updates the stored state.
                        Write("Signal", item.NodeId, false);
                        onSignal(item.NodeId);
                    }
                }
                catch (Exception ex)
                {
                    // The catch is per item, so a throwing handler does not stop the remaining
                    // items in the batch.
                    Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.WriteOPC);
                }
            }
        }

        /// <summary>
        /// 写入组内点位：点位名, 值, 点位名, 值 ...
        /// </summary>
        public void Write(string groupName, params object[] nodeIdValues)
        {
            try
            {
                IOpcuaGroup group = groups[groupName];
                List<Item> items = new List<Item>();
                // Reads the arguments in name/value pairs; e.g. ("CurrentBatch", 5) yields one
                // item. An odd count throws on the missing value and is logged.
                for (int i = 0; i < nodeIdValues.Length; i += 2)
                {
                    // First throws if a name is not in the group; because writing happens after
                    // the loop, the whole call then sends nothing and the error is logged.
                    Item item = group.Items.First(it => it.NodeId == (string)nodeIdValues[i]);
                    // A new Item carries the configured point's handle, id and name with the new
                    // value, leaving the configured item unchanged.
                    items.Add(new Item() { ClientHandle = item.ClientHandle, NodeId = item.NodeId, Name = item.Name, Value = nodeIdValues[i + 1] });
                }
                group.AsyncWrite(items.ToArray(), 0);
            }
            catch (Exception ex)
            {
                Common.Log.GetIns().WriteErrorLog(ex, Common.Log.LogType.WriteOPC);
            }
        }

        /// <summary>
        /// 点位值写入同名属性（实时值）
        /// </summary>
        public static void SetProperty(object target, Item item)
        {
            // The property name must equal the point's NodeId exactly.
            System.Reflection.PropertyInfo pi = target.GetType().GetProperty(item.NodeId);
            if (pi != null && pi.CanWrite && item.Value != null)
                pi.SetValue(target, System.Convert.ChangeType(item.Value, pi.PropertyType), null);
        }
    }
}
