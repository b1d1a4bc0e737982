// A level config as config.json "levels" holds it (LitJson, enums as ints), e.g.
// {"id":"1","objective":{"type":0,"oneStarAmount":10,"twoStarAmount":20,"threeStarAmount":30,"powerupType":0,"requiredState":0}}
// type: ObjectiveDescription.Type, powerupType: Powerup.Type, requiredState: PlayerState (flags, 0 = any).
namespace TabTale.RunnerCore.HollywoodRush
{
	public class LevelConfigData
	{
		public string id;
		public ObjectiveDescription objective;
	}

	/// <summary>
	/// What a level asks for: the objective type and the cumulative amounts of its three stars.
	/// </summary>
	public class ObjectiveDescription
	{
		public enum Type
		{
			COLLECT_COINS = 0,
			RUN = 1,
			JUMP_OVER_OBSTACLE = 2,
			SLIDE_UNDER_OBSTACLE = 3,
			COLLECT_COINS_USING_POWERUP = 4,
			GET_SCORE_MULTIPLIER = 5,
			USE_POWERUP = 6,
			DURATION = 7,
			CHASED = 8,
			COLLECT_BOX = 9,
			COLLECT_EDGAR = 10,
			USE_ANY_POWERUP = 11
		}

		public Type type;
		public int oneStarAmount;
		public int twoStarAmount;
		public int threeStarAmount;
		public Powerup.Type powerupType;
		public PlayerState requiredState;
	}
}
