using System;
using UnityEngine;

namespace Project.Campaign
{
    /// <summary>
    /// A campaign e-mail shown to the player: title, sender and body text.
    /// </summary>
    [Serializable]
    public class CampaignEmail
    {
        /// <summary>
        /// Public fields of a [Serializable] class are saved by Unity and shown in the inspector.
        /// </summary>
        public string title;
        public string sender;

        /// <summary>
        /// The inspector box for the body grows from 4 to 10 lines before scrolling.
        /// </summary>
        [TextArea(4, 10)]
        public string body;

        public CampaignEmail(string title, string sender, string body)
        {
            this.title = title;
            this.sender = sender;
            this.body = body;
        }
    }
}
