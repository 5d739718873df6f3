/*
 * Opens a prepared mail in Outlook through COM interop, addressed to the configured support
 * address, and checks whether Outlook is registered for automation.
 */
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Runtime.InteropServices;

namespace Ixrero.Lesen.Utils
{
    public static class MailHelper
    {
        /// <summary>
        /// Attachment entries that are empty or point to missing files are skipped without error.
        /// Display(false) only shows the draft non-modally for the user to send; nothing is sent
        /// here.
        /// </summary>
        public static void SendEmail(IEnumerable<string> attachments, string subject, string body)
        {
            var outLookApp = new Microsoft.Office.Interop.Outlook.Application();
            var mailItem = (MailItem)outLookApp.CreateItem(OlItemType.olMailItem);

            mailItem.Importance = OlImportance.olImportanceNormal;
            mailItem.ReadReceiptRequested = false;

            foreach (string attachmentPath in attachments)
            {
                if (!string.IsNullOrEmpty(attachmentPath) && System.IO.File.Exists(attachmentPath))
                {
                    mailItem.Attachments.Add(attachmentPath, Type.Missing, Type.Missing, Type.Missing);
                }
            }
            mailItem.Subject = subject;
            mailItem.To = Properties.Settings.Default.SupportMailAddress;
            mailItem.Body = body;

            mailItem.Display(false);
        }

        public static bool IsOutlookInstalled()
        {
            try
            {
                // Looks up the registered ProgID without starting Outlook; a null type means it is
                // not registered.
                return Type.GetTypeFromProgID("Outlook.Application") != null;
            }
            catch (COMException)
            {
                return false;
            }
        }
    }
}
