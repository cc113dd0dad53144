/*
 * Serializes weighing across scales that share a feed pipeline. The static feeding, waiting and
 * pipelineLock are shared by every ScaleSamePipeline instance, and only the scale held in feeding
 * gets its flag passed to the base MeasurementStart. A scale that starts while another is feeding
 * keeps its flag and joins the queue. When the feeding scale's WeighDone runs, the head of the
 * queue becomes the feeder and its stored flag is written. Example: A starts and feeds, then B and
 * C start and queue; A finishes and B is written; B finishes and C is written.
 */
using ControllerLib.Business.Model;
using Opc.Ua.Reference.Client;
using Opc.Ua.Reference.Client.Device;
using System.Collections.Generic;

namespace ControllerLib.Business.Scales
{
    /// <summary>
    /// 同管道秤：共用一条进料管道的秤同一时间只有一台计量
    /// 其它秤的计量旗标排队，前一台称量结束后再写入
    /// </summary>
    public class ScaleSamePipeline : ScaleEx
    {
        private static readonly object pipelineLock = new object();
        /// <summary>
        /// 正在使用管道的秤
        /// </summary>
        private static ScaleSamePipeline feeding;
        private static readonly Queue<ScaleSamePipeline> waiting = new Queue<ScaleSamePipeline>();
        /// <summary>
        /// Holds the flag from the latest queued MeasurementStart; a second call while waiting
        /// overwrites it but does not enqueue the scale again.
        /// </summary>
        private int waitingFlag;

        public ScaleSamePipeline(WorkOrderModel currentWorkOrder, Dictionary<string, string> systemConfig, ScaleAttribute scaleProperty, IOpcuaConfig opcuaConfig, Server server)
            : base(currentWorkOrder, systemConfig, scaleProperty, opcuaConfig, server)
        {
        }

        public override void MeasurementStart(int flag)
        {
            lock (pipelineLock)
            {
                if (feeding != null && feeding != this)
                {
                    waitingFlag = flag;
                    if (!waiting.Contains(this)) waiting.Enqueue(this);
                    return;
                }
                feeding = this;
            }
            base.MeasurementStart(flag);
        }

        protected override void WeighDone()
        {
            ScaleSamePipeline next = null;
            lock (pipelineLock)
            {
                if (feeding == this)
                {
                    feeding = waiting.Count > 0 ? waiting.Dequeue() : null;
                    next = feeding;
                }
            }
            base.WeighDone();
            if (next != null) next.WriteWaitingFlag();
        }

        private void WriteWaitingFlag()
        {
            base.MeasurementStart(waitingFlag);
        }

        public override void Dispose()
        {
            lock (pipelineLock)
            {
                if (feeding == this) feeding = null;
                List<ScaleSamePipeline> others = new List<ScaleSamePipeline>(waiting);
                others.Remove(this);
                waiting.Clear();
                others.ForEach(waiting.Enqueue);
            }
            base.Dispose();
        }
    }
}
