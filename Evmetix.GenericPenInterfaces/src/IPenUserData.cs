using System.Text;

namespace Evmetix.GenericPenInterfaces
{
    /// <class>
    /// Structure that represents the UserData of a pen.
    /// </class>
    public class UserData
    {
        /// <summary>
        /// This field is the user name.
        /// </summary>
        public string Name;

        /// <summary>
        /// This field is the email used for contact.
        /// </summary>
        public string Email;

        /// <summary>
        /// This field is the phone number used for contact.
        /// </summary>
        public string Phone;

        /// <summary>
        /// Constructs an instance of UserData with the given parameters
        /// </summary>
        /// <param name="name">name of user</param>
        /// <param name="email">e-mail of user</param>
        /// <param name="phone">phone no of user</param>
        public UserData(string name, string email, string phone)
        {
            this.Name = name;
            this.Email = email;
            this.Phone = phone;
        }

        /// <summary>
        /// Converts the value of this instance for displaying purpose.
        /// </summary>
        /// <returns>A string representation of this instance</returns>
        public override string ToString()
        {
            return new StringBuilder("name:").Append((string.IsNullOrEmpty(this.Name) ? string.Empty : this.Name))
                .Append(";Email:").Append(string.IsNullOrEmpty(this.Email) ? string.Empty : this.Email)
                .Append(";Phone:").Append((string.IsNullOrEmpty(this.Phone) ? string.Empty : this.Phone)).ToString();
        }
    }

    /// <summary>
    /// Interface that represents the user data feature of pen.
    /// </summary>
    public interface IPenUserData
    {
        /// <summary>
        /// Gets the user data.
        /// </summary>
        /// <returns>An instance of UserData containing the pen user data</returns>
        Evmetix.GenericPenInterfaces.UserData GetUserData();

        /// <summary>
        /// Sets the pen user data.
        /// </summary>
        /// <param name="userData">An instance of UserData containing the desired user data</param>
        void SetUserData(Evmetix.GenericPenInterfaces.UserData userData);
    }
}
