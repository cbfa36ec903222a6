// Stand-in for the Rewired input plug-in, not the real one: a player's button is down in the frame
// in which the host pressed that action for that player.
using StandIn;

namespace Rewired {
	public static class ReInput {
		public static PlayerHelper players { get; } = new PlayerHelper();

		public sealed class PlayerHelper {
			public Player GetPlayer(int playerId) { return new Player(playerId); }
		}
	}

	public sealed class Player {
		private readonly int id;
		internal Player(int id) { this.id = id; }

		/// <summary>
		/// True in the frame in which the host pressed the action for this player.
		/// </summary>
		public bool GetButtonDown(string actionName) { return Host.ActionDown(id, actionName); }
	}
}
