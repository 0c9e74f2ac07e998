namespace GameLauncher.Controls
{
    // The library's categories; AllGames shows every game.
    public enum Category
    {
        AllGames,
        FreeToPlay,
        Multiplayer,
        MacOS,
        Mobile,
        Installed,
        Favorites
    }
}
