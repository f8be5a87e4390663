/*
 * Ways to authenticate: login, PIN or one-time password.
 */
namespace ObvaTo.VelneLin.Services;

public enum ModeAuth
{
    Login,
    Pin,
    OneTimePassword,
}
