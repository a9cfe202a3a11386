using ApplicationCore.Common;
using WelreRix.Models.Backend;

namespace WelreRix.Requests.Backend
{
    public class UserCreateRequest : BaseRequest
    {
        public string type { get; set; }
        public string name { get; set; }
        public string email { get; set; }
        public string contact { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        public string branch_code { get; set; }
        public long role { get; set; }
        public int disabled { get; set; }
    }

    public class UserEditRequest : BaseRequest
    {
        public long id { get; set; }
        public string type { get; set; }
        public string name { get; set; }
        public string email { get; set; }
        public string contact { get; set; }
        public string username { get; set; }
        public string branch_code { get; set; }
        public long role { get; set; }
        public int disabled { get; set; }
    }

    public class UserChangePasswordRequest : BaseRequest
    {
        public string username { get; set; }
        public string password { get; set; }
    }

    public class UserResetPasswordRequest : BaseRequest
    {
        public string username { get; set; }
        public string old_password { get; set; }
        public string new_password { get; set; }
    }
}
