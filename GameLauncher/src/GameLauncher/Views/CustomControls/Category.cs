namespace GameLauncher.Controls
{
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
