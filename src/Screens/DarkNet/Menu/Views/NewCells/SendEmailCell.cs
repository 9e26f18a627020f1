using System;
using UnityEngine;
using UnityEngine.UI;
using Screens.DarkNet.Menu.Models;
using Screens.DarkNet.Menu.Models.NewDatas;

namespace Screens.DarkNet.Menu.Views.NewCells {
    /// <summary>
    /// News entry with a title, a message and a button that writes an email to the address the
    /// news gives.
    /// </summary>
    public class SendEmailCell : MessageCell {

		public override string ReuseIdentifier { get { return "SendEmailCellReuseIdentifier"; } }

        public Text textButton;

		public override void updateContent(New currentNew) {
            base.updateContent(currentNew);

            this.textButton.text = ((SendEmailData)currentNew.data).textButton;
        }

        public static float heightOfContent(New currentNew, SendEmailCell cell) {
            return MessageCell.heightOfContent(currentNew, cell);
        }

        public void sendEmailClick() {
            SendEmailData data = (SendEmailData)this.currentNew.data;
            Application.OpenURL("mailto:" + data.email + "?subject=" + Uri.EscapeDataString(data.subject));
        }
    }
}
