/*
 * Reads and writes the email address in a generic pen's user-data record.
 */
using Evmetix.Live.PenAccess.Common;
using Evmetix.GenericPenInterfaces;

namespace Evmetix.Live.PenAccess.LibraryLogic
{
    class GenericPenUserEmailProperty : IProperty
    {
        public PenProperty Get(BasicPen pen)
        {
            IPen nativePen = (IPen)pen.GetNativePen();
            IPenUserData penUserData = nativePen as IPenUserData;
            // The email is returned as the record holds it, with no null mapping.
            string email = penUserData.GetUserData().Email;
            return PenPropertyConverter.CreateStringProperty(email);
        }

        public void Set(BasicPen pen, PenProperty property)
        {
            IPen nativePen = (IPen)pen.GetNativePen();
            IPenUserData penUserData = nativePen as IPenUserData;
            string email = PenPropertyConverter.PenPropertyToString(property);
            // The whole record is read, modified and written back: only Email is replaced, so the
            // name and phone already on the pen are sent back unchanged.
            UserData userData = penUserData.GetUserData();
            userData.Email = email;
            
            penUserData.SetUserData(userData);
        }
    }
}
