/*
 * Plays looping alarm sounds and stops each one after its configured number of seconds.
 * InitializeFromXmlNode builds AlarmRing objects from "Alarm" child nodes and indexes them by
 * alarm id and by message id. StartAlarm and StopAlarm look a ring up by message id. A one-second
 * timer checks every ring on each tick and stops the ones that have run past timeRinging, and
 * StopAlarm halts that timer once no ring is still playing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Media;
using System.Xml;
using System.Timers;




namespace WELLAVIO.EAP.Utility
{
    public class AlarmRing
    {
        /// <summary>
        /// Stays null when the sound file did not exist at construction, which turns StartAlarm and
        /// StopAlarm into no-ops and keeps isRinging false.
        /// </summary>
        private SoundPlayer soundPlayer;
        private bool bRinging = false;
        /// <summary>
        /// 设置每次报警持续时间(秒为单位)
        /// </summary>
        public int timeRinging { get; set; }
        public bool isRinging
        {
            get
            {
                return bRinging;
            }
        }
        public int AlarmID { get; set; }
        public int MessageID { get; set; }
        public string AlarmText 
        { get; set; }
        /// <summary>
        /// 记录报警开始时间,得到的时间将用来判断是否结束报警。
        /// </summary>
        private DateTime startTime = DateTime.Now;
        public AlarmRing(string soundPath)
        {
            if (File.Exists(soundPath))
            {
                soundPlayer = new SoundPlayer(soundPath);
            }
        }

        public void StartAlarm()
        {
            // The guard keeps a second start from restarting the loop or resetting startTime, so
            // repeated starts do not lengthen an alarm already playing.
            if (soundPlayer != null && !bRinging)
            {
                soundPlayer.PlayLooping();
                bRinging = true;
                startTime = System.DateTime.Now;
            }

        }

        public void StopAlarm()
        {
            if (soundPlayer != null && bRinging)
            {
                soundPlayer.Stop();
                bRinging = false;
            }
        }

        /// <summary>
        /// 判断是否时间到了关闭报警声。
        /// </summary>
        public bool IsTimeToEnd()
        {
            // For example, with timeRinging 5 this is false at 5.0 seconds and true at 5.3.
            // Because the manager checks only once per second, a ring can play up to about a
            // second longer than configured.
            if ((DateTime.Now - startTime).TotalSeconds > this.timeRinging)
            {
                return true;
            }
            return false;
        }
    }

    public class AlarmRingManager
    {
        private System.Timers.Timer timerRing = null;
        /// <summary>
        /// Both maps are public and are replaced wholesale by InitializeFromXmlNode, which discards
        /// any earlier entries instead of merging with them.
        /// </summary>
        public Dictionary<int, AlarmRing> dictAlarmIDtoAlarm = new Dictionary<int, AlarmRing>();
        public Dictionary<int, AlarmRing> dictMessageIDtoAlarm = new Dictionary<int, AlarmRing>();

        public AlarmRingManager()
        {
            InitTimer();
        }

        /// <summary>
        /// 从Alarm列表节点读取Alarm设置,并初始化字典。
        /// </summary>
        /// <param name="alarmsXmlNode"></param>
        /// <returns></returns>
        public bool InitializeFromXmlNode(XmlNode alarmsXmlNode)
        {
            if (alarmsXmlNode == null)
            {
                return false;
            }
            dictAlarmIDtoAlarm = new Dictionary<int, AlarmRing>();
            dictMessageIDtoAlarm = new Dictionary<int, AlarmRing>();
            try
            {
                foreach (XmlNode node in alarmsXmlNode.ChildNodes)
                {
                    if (node.Name == "Alarm")
                    {
                        // A missing attribute throws NullReferenceException and a non-numeric
                        // value throws FormatException. The catch below then returns false, and
                        // the maps keep whatever was added before the bad node.
                        int aId = Convert.ToInt32(node.Attributes["id"].Value);
                        int mId = Convert.ToInt32(node.Attributes["messageID"].Value);
                        int timePlaying = Convert.ToInt32(node.Attributes["timePlaying"].Value);
                        string path = node.Attributes["path"].Value;
                        string text = node.Attributes["text"].Value;
                        AlarmRing ring = new AlarmRing(path);
                        ring.AlarmID = aId;
                        ring.MessageID = mId;
                        ring.timeRinging = timePlaying;
                        ring.AlarmText = text;
                        // On a repeated id the first ring wins and the later one is not stored.
                        if (!dictAlarmIDtoAlarm.ContainsKey(aId))
                        {
                            dictAlarmIDtoAlarm.Add(aId, ring);
                        }
                        if (!dictMessageIDtoAlarm.ContainsKey(mId))
                        {
                            dictMessageIDtoAlarm.Add(mId, ring);
                        }
                        // The counts drift apart when a node repeats only one of its two ids. For
                        // example, (id 1, msg 100) followed by (id 2, msg 100) gives counts 2 and
                        // 1, so loading stops with false.
                        if (dictAlarmIDtoAlarm.Count != dictMessageIDtoAlarm.Count)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
            catch (System.Exception ex)
            {
                WELLAVIO.Log.ZCLogger.SaveError(ex);
                return false;
            }
        }

        public bool StartAlarm(int MessageID)
        {
            if (dictMessageIDtoAlarm.ContainsKey(MessageID))
            {
                dictMessageIDtoAlarm[MessageID].StartAlarm();
                // The timer starts even when the ring has no sound player and so cannot ring. In
                // that case the ticks simply find nothing to stop.
                timerRing.Start();
                return true;
            }
            return false;
        }

        public bool StopAlarm(int MessageID)
        {
            if (dictMessageIDtoAlarm.ContainsKey(MessageID))
            {
                dictMessageIDtoAlarm[MessageID].StopAlarm();
                // Stops the timer only when no ring at all is still playing, so other active
                // alarms keep being checked for their end time.
                if (!dictAlarmIDtoAlarm.Values.Any(ring => ring.isRinging))
                {
                    timerRing.Stop();
                }
                return true;
            }
            return false;
        }

        public bool StopAllAlarm()
        {
            // Leaves the timer running, and it goes on ticking harmlessly until a later StopAlarm
            // finds nothing playing.
            foreach (KeyValuePair<int, AlarmRing> kvp in dictAlarmIDtoAlarm)
            {
                if (kvp.Value.isRinging)
                {
                    kvp.Value.StopAlarm();
                }
            }
            return true;
        }

        private void InitTimer()
        {
            int Intervel = 1000;
            timerRing = new System.Timers.Timer(Intervel);
            // AutoReset makes Elapsed fire every second until Stop is called.
            timerRing.AutoReset = true;
            timerRing.Elapsed += new ElapsedEventHandler(timer_Tick);
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so this loop runs alongside
        /// calls from the caller's thread.
        /// </summary>
        private void timer_Tick(object sender, ElapsedEventArgs e)
        {
            foreach (KeyValuePair<int, AlarmRing> kvp in dictAlarmIDtoAlarm)
            {
                if (kvp.Value.isRinging && kvp.Value.IsTimeToEnd())
                {
                    kvp.Value.StopAlarm();
                }
            }
        }
    }
}
