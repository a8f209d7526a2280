/*
 * Wraps the contact manager obtained from the application context: every query, import, modify and
 * delete call is forwarded with the same arguments, and its int result is returned unchanged.
 * Through the base class the instance is subscribed to the shared event aggregator, and
 * BasementCallBack routes incoming contact messages by runtime type to seven public Action fields.
 * Callers assign those fields to receive typed messages; any left unassigned are skipped.
 */
#region

using System.Collections.Generic;
using TS.Foundation;
using TS.Foundation.Data.Contact;
using TS.Foundation.Message.Contact;

#endregion

namespace ICloudRecovery.Service.ManagerEncaps
{
    public class ContactManager : ManagerBase, IContactManager
    {
        /// <summary>
        /// Set once in the constructor; every public operation goes through it.
        /// </summary>
        private IContactManager _iContactManager;

        /// <summary>
        /// The base constructor runs first and already subscribes BasementCallBack, so messages can
        /// arrive before this line assigns the wrapped manager; the callback touches only the
        /// Action fields.
        /// </summary>
        public ContactManager()
        {
            _iContactManager = _AppContext.GetContactManager();
        }

        /// <summary>
        /// ref lets the wrapped manager fill or replace both lists, and those changes reach the
        /// caller.
        /// </summary>
        public int QueryContactAndGroup(string handle, ref List<GroupInfoWrapper> groups, ref List<ContactInfoWrapper> contacts)
        {
            return _iContactManager.QueryContactAndGroup(handle, ref groups, ref contacts);
        }

        public int ImportContact(string handle, ref ContactInfoWrapper contact)
        {
            return _iContactManager.ImportContact(handle, ref contact);
        }

        public int ImportContacts(string handle, List<ContactInfoWrapper> contacts)
        {
            return _iContactManager.ImportContacts(handle, contacts);
        }

        public int ModifyContact(string handle, ref ContactInfoWrapper contact)
        {
            return _iContactManager.ModifyContact(handle, ref contact);
        }

        public int DeleteContact(string handle, string key)
        {
            return _iContactManager.DeleteContact(handle, key);
        }

        public int DeleteContacts(string handle, List<string> keys)
        {
            return _iContactManager.DeleteContacts(handle, keys);
        }

        public int ImportGroup(string handle, GroupInfoWrapper group)
        {
            return _iContactManager.ImportGroup(handle, group);
        }

        public int DeleteGroup(string handle, string key)
        {
            return _iContactManager.DeleteGroup(handle, key);
        }

        public int ModifyGroups(string handle, List<GroupInfoWrapper> groups)
        {
            return _iContactManager.ModifyGroups(handle, groups);
        }

        public int BuildHeadshot(string handle, string localPath, ref byte[] headshot)
        {
            return _iContactManager.BuildHeadshot(handle, localPath, ref headshot);
        }

        public int ModifyContacts(string handle, ref List<ContactInfoWrapper> contacts)
        {
            return _iContactManager.ModifyContacts(handle, ref contacts);
        }

        public int InsertGroups(string handle, List<GroupInfoWrapper> groups)
        {
            return _iContactManager.InsertGroups(handle, groups);
        }

        /// <summary>
        /// Plain public fields, null until assigned; any code holding the instance can replace or
        /// clear them.
        /// </summary>
        public System.Action<ContactAndGroupQueryMessage> ActionContactAndGroupQuery;

        public System.Action<ContactAndGroupQueryCompletedMessage> ActionContactAndGroupQueryCompleted;

        public System.Action<ImportContactBegin> ActionImportContactBegin;

        public System.Action<ImportContactMessage> ActionImportContact;

        public System.Action<ImportContactEnd> ActionImportContactEnd;

        public System.Action<DeleteContactBegin> ActionDeleteContactBegin;

        public System.Action<DeleteContactEnd> ActionDeleteContactEnd;

        /// <summary>
        /// Tests the message against each type in turn, hands the first match, already cast, to its
        /// Action, and then returns; messages of any other type are ignored.
        /// </summary>
        protected override void BasementCallBack(object obj)
        {
            if (obj is ContactAndGroupQueryMessage)
            {
                ActionContactAndGroupQuery?.Invoke(obj as ContactAndGroupQueryMessage);
                return;
            }

            if (obj is ContactAndGroupQueryCompletedMessage)
            {
                ActionContactAndGroupQueryCompleted?.Invoke(obj as ContactAndGroupQueryCompletedMessage);
                return;
            }

            if (obj is ImportContactBegin)
            {
                ActionImportContactBegin?.Invoke(obj as ImportContactBegin);
                return;
            }

            if (obj is ImportContactMessage)
            {
                ActionImportContact?.Invoke(obj as ImportContactMessage);
                return;
            }

            if (obj is ImportContactEnd)
            {
                ActionImportContactEnd?.Invoke(obj as ImportContactEnd);
                return;
            }

            if (obj is DeleteContactBegin)
            {
                ActionDeleteContactBegin?.Invoke(obj as DeleteContactBegin);
                return;
            }

            if (obj is DeleteContactEnd)
            {
                ActionDeleteContactEnd?.Invoke(obj as DeleteContactEnd);
                return;
            }
        }
    }
}
