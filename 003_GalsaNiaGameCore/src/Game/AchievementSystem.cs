namespace GalsaNia.Game.Core.Game
{
    /// <summary>
    /// Reports achievements to the one listener of each kind: granted ones by id, and the
    /// progress of counted or flagged ones, which is kept in the game state.
    /// </summary>
    public class AchievementSystem : GameComponent
    {
        public delegate void AchievementGrantedDelegate(string id);
        public delegate void AchievementUpdatedDelegate(AchievementState state);

        public AchievementGrantedDelegate OnAchievementGranted;
        public AchievementUpdatedDelegate OnAchievementUpdated;

        public AchievementSystem(GameContext context)
            : base(context)
        {
        }

        public void Grant(string id)
        {
            if (OnAchievementGranted != null)
            {
                OnAchievementGranted(id);
            }
        }

        public void Increment(string id)
        {
            AchievementState state = GetState(id);
            state.Increment();
            Update(state);
        }

        public void AddFlag(string id, string flag)
        {
            AchievementState state = GetState(id);
            state.AddFlag(flag);
            Update(state);
        }

        private AchievementState GetState(string id)
        {
            return new AchievementState(GameState.GetEntry(Context.GameState.GetSection("achievements"), "achievement", id));
        }

        private void Update(AchievementState state)
        {
            if (OnAchievementUpdated != null)
            {
                OnAchievementUpdated(state);
            }
        }
    }
}
