/*
 * Reads and writes the phone number in a generic pen's user-data record.
 */
using Evmetix.Live.PenAccess.Common;
using Evmetix.GenericPenInterfaces;

namespace Evmetix.Live.PenAccess.LibraryLogic
{
    class GenericPenUserPhoneProperty : IProperty
    {
        public PenProperty Get(BasicPen pen)
        {
            IPen nativePen = (IPen)pen.GetNativePen();
            IPenUserData penUserData = nativePen as IPenUserData;
            // The phone number is returned as the record holds it, with no null mapping.
            string phone = penUserData.GetUserData().Phone;
            return PenPropertyConverter.CreateStringProperty(phone);
        }

        public void Set(BasicPen pen, PenProperty property)
        {
            IPen nativePen = (IPen)pen.GetNativePen();
            IPenUserData penUserData = nativePen as IPenUserData;
            string phone = PenPropertyConverter.PenPropertyToString(property);
            // The full record is fetched and only Phone is changed, so the name and email go back
            // to the pen as they were.
            UserData userData = penUserData.GetUserData();
            userData.Phone = phone;
            
            penUserData.SetUserData(userData);
        }
    }
}
