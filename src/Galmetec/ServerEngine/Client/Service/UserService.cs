using System.Collections.Generic;
using Galmetec.ServerEngine.Client.Model;

namespace Galmetec.ServerEngine.Client.Service
{
    /// <summary>
    /// Accounts: logging in by device, social id or login, creating users and changing their
    /// names and ids. A login the backend refuses comes back as a user with UserId -1.
    /// </summary>
    public class UserService : BaseService
    {
        public User LoginByDevice(string deviceId)
        {
            return Receive<User>("user/User/LoginByDevice", new { deviceId });
        }

        public User LoginByGameCenterId(string gameCenterId)
        {
            return Receive<User>("user/User/LoginByGameCenterId", new { gameCenterId });
        }

        public User LoginByGooglePlayId(string googlePlayId)
        {
            return Receive<User>("user/User/LoginByGooglePlayId", new { googlePlayId });
        }

        public User Login(string login, string password)
        {
            return Receive<User>("user/User/Login", new { login, password });
        }

        public User AddUser(User user)
        {
            return Receive<User>("user/User/AddUser", new { user });
        }

        public bool IsUsernameExist(string username)
        {
            return ReceiveBool("user/User/IsUsernameExist", new { username });
        }

        /// <summary>
        /// A refused name comes back as the user's Username set to INVALID_NAME_... .
        /// </summary>
        public User SetUsername(int userId, string username)
        {
            return Receive<User>("user/User/SetUsername", new { userId, username });
        }

        public User SetGameCenterId(int userId, string gameCenterId)
        {
            return Receive<User>("user/User/SetGameCenterId", new { userId, gameCenterId });
        }

        public User SetGooglePlayId(int userId, string googlePlayId)
        {
            return Receive<User>("user/User/SetGooglePlayId", new { userId, googlePlayId });
        }

        public bool IsGameCenterIDExist(string gameCenterId)
        {
            return ReceiveBool("user/User/IsGameCenterIDExist", new { gameCenterId });
        }

        public bool IsGooglePlayIdExist(string googlePlayId)
        {
            return ReceiveBool("user/User/IsGooglePlayIdExist", new { googlePlayId });
        }

        public bool IsUserDeviceIDExist(List<string> deviceIds)
        {
            return ReceiveBool("user/User/IsUserDeviceIDExist", new { deviceIds });
        }

        /// <summary>
        /// -1 when no user has that login.
        /// </summary>
        public int GetUserIdByLogin(string login)
        {
            return ReceiveInt("user/User/GetUserIdByLogin", new { login });
        }

        public string GetUsername(int userId)
        {
            return Receive<string>("user/User/GetUsername", new { userId });
        }

        /// <summary>
        /// True while the session given at login is still the user's own.
        /// </summary>
        public bool PingUser(int userId)
        {
            return ReceiveBool("user/User/PingUser", new { userId });
        }

        public bool SetAchievementProgress(int userId, string achievementDefId, int progress)
        {
            return ReceiveBool("user/User/SetAchievementProgress", new { userId, achievementDefId, progress });
        }
    }
}
