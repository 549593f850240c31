/*
 * Registers the game logic services in SimpleIoc.Default from the static constructor.
 * InitializeLocator is empty; calling it only makes sure that constructor has run. The two
 * next-player strategies share one base type, so they are registered under keys taken from
 * NextTurnType names and must be resolved by key.
 */
using braleTo.QuestionAction.Contracts.Entities.Settings;
using braleTo.QuestionAction.GameLogics;
using GalaSoft.MvvmLight.Ioc;


namespace braleTo.QuestionAction.IoC
{
    public class GameLogicsLocator
    {
        static GameLogicsLocator()
        {
            InitializeGameLogics();
        }

        public static void InitializeLocator()
        {
        }

        private static void InitializeGameLogics()
        {
            SimpleIoc.Default.Register<IGameBuilder, GameBuilder>();
            SimpleIoc.Default.Register<IGameEndIndicator, GameEndIndicator>();
            SimpleIoc.Default.Register<ITaskPointsClarifier, TaskPointsClarifier>();
            SimpleIoc.Default.Register<PickNextPlayerStrategyBase>(() => new OrderedPickNextPlayerStrategy(), NextTurnType.Ordered.ToString());
            SimpleIoc.Default.Register<PickNextPlayerStrategyBase>(() => new RandomPickNextPlayerStrategy(), NextTurnType.Random.ToString());
        }
    }
}
