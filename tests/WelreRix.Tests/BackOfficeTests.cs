/*
 * Drives the back-office HTTP API through the shared AppFactory's Api client. One test covers
 * sign-in, token refresh and the auth guard on backend and mobile routes. The other runs the
 * maker-checker flow: creating a role or user only files a change request, which takes effect
 * after a second call approves the request id that the factory reports as pending for that module.
 * Both tests sign in as the seeded superadmin.
 */
using Xunit;

namespace WelreRix.Tests
{
    /// <summary>
    /// Belonging to the "app" collection means these tests share the AppFactory fixture with the
    /// other classes here, and xUnit runs the collection's tests one after another.
    /// </summary>
    [Collection("app")]
    public class BackOfficeTests
    {
        private readonly AppFactory _app;
        private readonly Api _api;

        public BackOfficeTests(AppFactory app)
        {
            _app = app;
            _api = app.Api;
        }

        /// <summary>
        /// Approves whatever request _app.PendingChange returns for the module, so it must run
        /// right after the call that filed it; a non-200 reply fails the calling test.
        /// </summary>
        private async Task Approve(string token, string module, string area)
        {
            var reply = await _api.Post($"/api/backend/{area}/approval", new { actionTaken = "approve", changeRequestId = _app.PendingChange(module) }, token);
            Assert.Equal(200, reply.Status);
        }

        [Fact]
        public async Task Sign_in_refresh_and_the_guard()
        {
            // A wrong password is answered with 422, not 401.
            Assert.Equal(422, (await _api.Post("/api/backend/auth/sign-in", new { Username = "superadmin", Password = "wrong" })).Status);
            string token = await _api.SignIn();
            var refreshed = await _api.Post("/api/backend/auth/refresh", null, token);
            Assert.Equal(200, refreshed.Status);
            // The refresh reply carries the new token in its "message" field.
            string newToken = (string)refreshed.Data["message"];

            Assert.Equal(401, (await _api.Post("/api/backend/users/list")).Status);
            // Appending one character breaks the signature, so the guard returns 401 as it does
            // with no token.
            Assert.Equal(401, (await _api.Post("/api/backend/users/list", null, newToken + "x")).Status);
            Assert.Equal(200, (await _api.Post("/api/backend/users/list", null, newToken)).Status);
            // A valid backend token still gets 401 on a mobile route.
            Assert.Equal(401, (await _api.Post("/api/mobile/beneficiaries/list", null, newToken)).Status);
        }

        [Fact]
        public async Task Maker_checker_with_two_users_and_permissions()
        {
            string admin = await _api.SignIn();
            var role = await _api.Post("/api/backend/roles/create", new { user_type = "BACKEND", user_level = 20, role_name = "User Officer", permissions = new[] { "user-view", "user-create", "user-approve" }, disabled = 0 }, admin);
            Assert.Equal(200, role.Status);
            // The duplicate name is refused even though the first role is still awaiting approval.
            Assert.Equal(422, (await _api.Post("/api/backend/roles/create", new { user_type = "BACKEND", user_level = 20, role_name = "User Officer", permissions = new[] { "user-view" }, disabled = 0 }, admin)).Status);
            await Approve(admin, "ROLE", "roles");
            // Relies on the newly approved role being the last row of the list; each cell is an
            // object whose "value" holds the data.
            long roleId = (long)(await _api.Post("/api/backend/roles/list", null, admin)).Data["tableData"].Last["id"]["value"];

            object NewUser(string username) => new { type = "BACKEND", name = username, email = username + "@bank.local", contact = "0771234567", username, branch_code = "001", role = roleId, password = "secret1", disabled = 0 };
            Assert.Equal(200, (await _api.Post("/api/backend/users/create", NewUser("officer1"), admin)).Status);
            // A second request for the same username is refused while the first is still pending.
            Assert.NotEqual(200, (await _api.Post("/api/backend/users/create", NewUser("officer1"), admin)).Status);
            await Approve(admin, "USER", "users");

            string officer = await _api.SignIn("officer1", "secret1");
            // officer1's role has user-create, so this call files a pending USER request.
            Assert.Equal(200, (await _api.Post("/api/backend/users/create", NewUser("officer2"), officer)).Status);
            long request = _app.PendingChange("USER");
            // officer1 also holds user-approve but still gets 401 here, because it is approving a
            // request it made itself.
            var own = await _api.Post("/api/backend/users/approval", new { actionTaken = "approve", changeRequestId = request }, officer);
            Assert.Equal(401, own.Status);
            // The role lists only user permissions, so the roles area is refused.
            Assert.Equal(401, (await _api.Post("/api/backend/roles/list", null, officer)).Status);

            await Approve(admin, "USER", "users");
            // officer2 can sign in only once another user has approved the request.
            Assert.NotNull(await _api.SignIn("officer2", "secret1"));
        }
    }
}
