// Project type: callback taking a GameView.
namespace Discord
{
    public delegate void GameViewDelegate(GameView view);
}
