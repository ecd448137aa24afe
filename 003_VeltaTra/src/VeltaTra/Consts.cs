/*
 * Holds the user PIN that PluginContextModule uses to authenticate when resolving ICredentials.
 */
namespace VeltaTra
{
    public static class Consts
    {
        public const string IikoUserPin = "<IIKO_USER_PIN>";
    }
}
