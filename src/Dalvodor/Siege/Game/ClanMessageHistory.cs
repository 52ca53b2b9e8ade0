using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Dalvodor.Siege.SharedDataDefinitions;

/***********************************************************************************
 * This is a utility class for keeping track of clan messages in the client. 
 * It maintains a capped list of valid clan messages that can be retrieved via 
 * GetMessageHistory.
***********************************************************************************/
namespace Dalvodor.Siege.Game
{
    public class ClanMessageHistory
    {
        List<ClanMessage> messageHistory = new List<ClanMessage>();

        public ClanMessageHistory() { }

        /// <summary>
        /// Keeps arrival order, oldest first; a 76th new id drops index 0, leaving 75.
        /// </summary>
        public void AddMessage(ClanMessage message)
        {
            // Non-persistent messages are ignored.
            if (ClanMessage.IsPersistentMessage(message))
            {
                //If we have a message with this same ID already in the list, overwrite it with this.
                for (int i = 0; i < messageHistory.Count; i++)
                {
                    if (messageHistory[i].id == message.id)
                    {
                        // Replacing in place keeps the original position and count, so no trim is
                        // needed.
                        messageHistory[i] = message;
                        return;//done.
                    }
                }

                //No dupe was found; add the new Message to the list
                messageHistory.Add(message);

                //Maintain a max len
                if (messageHistory.Count > 75)
                    messageHistory.RemoveRange(0, messageHistory.Count - 75);
            }
        }

        public IEnumerable<ClanMessage> GetMessageHistory()
        {
            // Reads the live list lazily, so later additions still appear.
            for (int i = 0; i < messageHistory.Count; i++)
                yield return messageHistory[i];//return each Message
        }

    }
}
