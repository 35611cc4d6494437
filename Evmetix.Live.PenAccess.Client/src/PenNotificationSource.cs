/*
 * Turns one JSON notification string from the service into a call on one of four events. Process
 * deserializes the text into a Notification, then checks which pair of fields is present and
 * raises the matching event with the pen it was given. Unknown or incomplete notifications are
 * logged and dropped. Events fire synchronously on the thread that calls Process.
 */
using System;
using System.Runtime.Serialization.Json;
using System.IO;
using System.Text;
using Evmetix.Live.PenAccess.Common;
using Evmetix.Live.PenAccess.Common.Logging;

namespace Evmetix.Live.PenAccess.Client
{
    /// <summary>
    /// A source for pen events, takes the raw event notification as returned by fmwk, parses it
    /// and calls the right event/operation
    /// <remarks>This is the central point of notification handling</remarks>
    /// </summary>
    public class PenNotificationSource
    {
        /// <summary>
        /// Called when a Pen button is pressed
        /// </summary>
        public event ButtonDelegate ButtonPressed;

        /// <summary>
        /// Called when a Pen button is released
        /// </summary>
        public event ButtonDelegate ButtonReleased;

        /// <summary>
        /// Called when a Pen pidget is touched
        /// </summary>
        public event PidgetDelegate PidgetEntered;

        /// <summary>
        /// Called when the memory threshold is reached by the pen
        /// </summary>
        public event MemoryThresholdDelegate MemoryThresholdReached;

        /// <summary>
        /// Processes the json string sent by APC, and routes the event to the clients
        /// </summary>
        /// <param name="notificationData">The json notification string sent by APC</param>
        public void Process(IPen pen, string notificationData)
        {
            // A null result is logged and ignored, but malformed JSON is not caught here, so the
            // serializer's exception leaves Process.
            Notification notification = Parse(notificationData);
            if (notification == null)
            {
                Evmetix.Live.PenAccess.Common.Logging.PAFLogger.Error(string.Format("Failed to parse notification, received null object"));
                return;
            }

            // Button notification
            if (notification.Btn != null && notification.State != null)
            {
                // Order matters: the button pair is tested first, so a notification that also
                // carries pidget or memory fields is handled only as a button event. Names are
                // compared case-sensitively, and the Barrel default is always overwritten, or the
                // method returns before it is used.
                PenButton button = PenButton.btnBarrel;
                if (notification.Btn == "Erase") button = PenButton.btnErase;
                else if (notification.Btn == "Barrel") button = PenButton.btnBarrel;
                else
                {
                    Common.Logging.PAFLogger.Error(string.Format("Button {0} is not supported in notification json", notification.Btn));
                    return;
                }

                // Only the exact states Release and Press are accepted; any other state is logged
                // and no event is raised.
                if (notification.State == "Release")
                {
                    if (ButtonReleased != null) ButtonReleased(pen, button);
                }
                else if (notification.State == "Press")
                {
                    if (ButtonPressed != null) ButtonPressed(pen, button);
                }
                else
                {
                    Common.Logging.PAFLogger.Error(string.Format("State {0} is not supported in notification json", notification.State));
                    return;
                }
            }

            // Pidget notification
            else if (notification.pId != null && notification.pSend != null)
            {
                // pSend is passed through unchanged, true or false, so one event covers both
                // touching and leaving the pidget.
                if (PidgetEntered != null) PidgetEntered(pen, notification.pId.Value, notification.pSend.Value);
            }

            // Memory threshold notification
            else if (notification.pMemThresh != null && notification.pFillLevel != null)
            {
                // Both percentages reach the handler unchanged; for example, pMemThresh 80 with
                // pFillLevel 83 raises the event with 80 and 83.
                if (MemoryThresholdReached != null) MemoryThresholdReached(pen, notification.pMemThresh.Value, notification.pFillLevel.Value);
            }

            else
            {
                Common.Logging.PAFLogger.Error(string.Format("Notification {0} is of bad format", notification));
                return;
            }
        }


        /// <summary>
        /// Converts a jsonString representing one notification to a <see cref="Notification"/> object
        /// </summary>
        /// <param name="jsonString">the notification json formated</param>
        /// <returns>Notification object</returns>
        private Notification Parse(string jsonString)
        {
            // A new serializer is built on every call. JSON keys must match the Notification
            // member names exactly, such as Btn or pFillLevel. Absent keys leave the nullable
            // fields null, which the presence checks in Process rely on. A null string throws from
            // Encoding.GetBytes.
            DataContractJsonSerializer deserializer = new DataContractJsonSerializer(typeof(Notification));
            MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(jsonString));
            return (Notification)deserializer.ReadObject(stream);
        }
    }
}
