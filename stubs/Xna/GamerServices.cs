// Stand-in for Xbox Live in XNA Framework 3.1 (Microsoft.Xna.Framework.GamerServices), a sign-in
// and billing service: the game is unpaid (trial) and nobody is signed in. Only a test's own call
// may set IsTrialMode.
namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        public static bool IsTrialMode { get; set; } = true;

        /// <summary>Buys nothing.</summary>
        public static void ShowMarketplace(PlayerIndex player) { }
    }

    public class GamerPrivileges
    {
        public bool AllowPurchaseContent { get { return false; } }
    }

    public class SignedInGamer
    {
        public GamerPrivileges Privileges { get; } = new GamerPrivileges();
    }

    public class SignedInGamerCollection
    {
        /// <summary>Nobody is signed in on any pad.</summary>
        public SignedInGamer this[PlayerIndex index] { get { return null; } }
    }

    public static class Gamer
    {
        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();
    }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game) { }
    }
}
