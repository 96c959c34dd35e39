/*
 * Holds the id, name and surname that a successful login returns, exposed as read-write properties
 * over plain backing fields.
 */
namespace TestClient
{
    internal class Account
    {
        private int _id;
        /// <summary>
        /// The constructor does not set this field, so Status stays null until it is assigned
        /// through the property.
        /// </summary>
        private string _status;
        private string _name;
        private string _surname;

        public Account(int id, string name, string surname)
        {
            _id = id;
            _name = name;
            _surname = surname;
        }

        public int Id
        {
            set { _id = value; }
            get { return _id; }
        }
        public string Status
        {
            set { _status = value; }
            get { return _status; }
        }
        public string Name
        {
            set { _name = value; }
            get { return _name; }
        }
        public string Surname
        {
            set { _surname = value; }
            get { return _surname; }
        }
    }
}
