// Stand-in for Outlook's interop assembly (Microsoft.Office.Interop.Outlook), written from this
// program's callers. Outlook itself is a host program, so composing a mail here only writes the
// mail to the console when it is displayed.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType
    {
        olMailItem
    }

    public enum OlImportance
    {
        olImportanceNormal
    }

    public class Application
    {
        /// <summary>Creates a new, empty item of the given type (a MailItem).</summary>
        public object CreateItem(OlItemType ItemType)
        {
            return new MailItem();
        }
    }

    public class MailItem
    {
        public MailItem()
        {
            Attachments = new Attachments();
        }

        public OlImportance Importance { get; set; }

        public bool ReadReceiptRequested { get; set; }

        public Attachments Attachments { get; }

        public string Subject { get; set; }

        public string To { get; set; }

        public string Body { get; set; }

        /// <summary>Shows the composed mail (here: writes it to the console).</summary>
        public void Display(object Modal)
        {
            Console.WriteLine("To: " + To);
            Console.WriteLine("Subject: " + Subject);
            foreach (var attachment in Attachments.Names)
            {
                Console.WriteLine("Attachment: " + attachment);
            }
            Console.WriteLine();
            Console.WriteLine(Body);
        }
    }

    public class Attachments
    {
        internal readonly List<string> Names = new List<string>();

        /// <summary>Attaches the file Source; Type, Position and DisplayName may be Missing.</summary>
        public void Add(object Source, object Type, object Position, object DisplayName)
        {
            var path = Convert.ToString(Source);
            Names.Add(DisplayName is string ? DisplayName + " (" + path + ")" : path);
        }
    }
}
