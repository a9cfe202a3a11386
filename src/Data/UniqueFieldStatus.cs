/*
 * Four flags telling whether a uid, email, phone number or NIC already exists.
 */
namespace WelreRix.Data{
    class UniqueFieldStatus{
        public bool uidExist { get; set; }
        public bool emailExist { get; set; }
        public bool phoneNoExists { get; set; }
        public bool nicExists { get; set; }
    }
}
