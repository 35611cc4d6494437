/*
 * Reads and writes the user name kept in a generic pen's user-data record.
 */
using Evmetix.Live.PenAccess.Common;
using Evmetix.GenericPenInterfaces;

namespace Evmetix.Live.PenAccess.LibraryLogic
{
    class GenericPenNameProperty : IProperty
    {
        public PenProperty Get(BasicPen pen)
        {
            IPen nativePen = (IPen)pen.GetNativePen();
            IPenUserData penUserData = nativePen as IPenUserData;
            // The name is returned as the record holds it; unlike the Athena name, null is not
            // mapped to an empty string.
            string name = penUserData.GetUserData().Name;
            return PenPropertyConverter.CreateStringProperty(name);
        }

        public void Set(BasicPen pen, PenProperty property)
        {
            IPen nativePen = (IPen)pen.GetNativePen();
            IPenUserData penUserData = nativePen as IPenUserData;
            string name = PenPropertyConverter.PenPropertyToString(property);
            // The whole record is fetched, one field is changed and the record is written back, so
            // the email and phone keep their current values.
            UserData userData = penUserData.GetUserData();

            userData.Name = name;

            penUserData.SetUserData(userData);
        }
    }
}
