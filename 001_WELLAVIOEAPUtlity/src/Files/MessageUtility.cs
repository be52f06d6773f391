/*
 * Passes MessageItem objects between threads through two static FIFO queues, picked by an index of
 * 0 or 1. A producer calls PushMessage and a consumer polls PopMessage with the same index. Each
 * queue is its own lock, so the two channels never block each other. Push and pop log any
 * exception and swallow it. MessageItem carries a device id, the text and a MessageEnum code, and
 * MessagePoolSize reports only the backlog of channel 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;

namespace WELLAVIO.EAP.Utlity
{
    public class MessageUtility
    {

        #region "Queue message process"


        #region "queue message"
        /// <summary>
        /// Queue for channel 0. The queue object is also the lock that PushMessage and PopMessage
        /// take, so Enqueue and Dequeue from different threads never interleave.
        /// </summary>
        static Queue<MessageItem> queueMessage = new Queue<MessageItem>();
        /// <summary>
        /// Queue for channel 1, locked on its own object so that traffic on one channel does not
        /// wait on the other.
        /// </summary>
        static Queue<MessageItem> queueMessage2 = new Queue<MessageItem>();
        static List<string> listLot = new List<string>();
        static Queue<string> queueLog = new Queue<string>();

        #endregion
        /// <summary>
        /// Push message from dispatch csv thread to main thread
        /// </summary>
        /// <param name="tubeID"></param>
        /// <param name="message"></param>
        /// <param name="messageEnum"></param>
        /// <param name="index"></param>
        public static void PushMessage(string tubeID, string message, MessageEnum messageEnum, int index)
        {
            try
            {
                // Only 0 and 1 select a queue, so any other index drops the message silently.
                if (index.Equals(0))
                {
                    lock (queueMessage)
                    {
                        MessageItem messItem = new MessageItem
                        {
                            DeviceID = tubeID,
                            Message = message,
                            MessageType = messageEnum
                        };
                        queueMessage.Enqueue(messItem);
                    }
                }
                if (index.Equals(1))
                {
                    lock (queueMessage2)
                    {
                        MessageItem messItem = new MessageItem
                        {
                            DeviceID = tubeID,
                            Message = message,
                            MessageType = messageEnum
                        };
                        queueMessage2.Enqueue(messItem);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so the caller is not told that the push
                // failed.
                WELLAVIO.Log.ZCLogger.SaveError(ex);
            }

        }

        /// <summary>
        /// Pop message from dispatch csv thread to main thread
        /// </summary>
        /// <param name="Message"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static bool PopMessage(out MessageItem Message, int index)
        {
            // Assigned first because an out parameter must be set on every path, and every false
            // return leaves it null.
            Message = null;
            try
            {
                if (index.Equals(0))
                {
                    lock (queueMessage)
                    {
                        // An empty queue returns false at once instead of blocking, so the
                        // consumer has to poll.
                        if (queueMessage.Count > 0)
                        {
                            Message = queueMessage.Dequeue();
                            if (queueMessage.Count == 0)
                            {
                                queueMessage.Clear();
                            }

                            if (Message != null)
                            {
                                return true;
                            }
                        }
                    }
                }
                if (index.Equals(1))
                {
                    lock (queueMessage2)
                    {
                        if (queueMessage2.Count > 0)
                        {
                            Message = queueMessage2.Dequeue();
                            if (queueMessage2.Count == 0)
                            {
                                queueMessage2.Clear();
                            }

                            if (Message != null)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                WELLAVIO.Log.ZCLogger.SaveError(ex);
            }

            // Reached for an empty queue, for an index other than 0 or 1, or after a logged
            // exception.
            return false;
        }

        public static int MessagePoolSize
        {
            get
            {
                // Counts only the channel 0 queue, so items waiting on channel 1 are not included.
                return queueMessage.Count;
            }
        }


        #endregion
    }



    public class MessageItem
    {
        public string Message
        {
            get;
            set;
        }

        public MessageEnum MessageType
        {
            get;
            set;
        }

        public string DeviceID
        {
            get;
            set;
        }
    }

    public enum MessageEnum
    {
        AllOK = 0,
        CheckFail = 1,
        CheckSuccessContinue = 2,
        NotCheckStatus = 3,
        CameraError = 10,
        ImageModuleError = 11,
        /// <summary>
        /// 图片模块超时
        /// </summary>
        ImageModuleTimeout = 12,
        ImageModuleResponse = 13,
        WCFComError = 14,
        //定义其它错误
        OtherError = 9999,
    }
}
