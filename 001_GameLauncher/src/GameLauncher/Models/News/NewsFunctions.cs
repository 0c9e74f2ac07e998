// PLACEHOLDER
using System.Collections.Generic;
namespace GameLauncher.Models.News
{
    public class NewsAlert { public string interactionURL; }
    public class NewsContent { public List<NewsAlert> Alerts; }
    public class NewsFunctions
    {
        public NewsContent newsContent;
        public NewsFunctions(MainWindow main) { }
        public void FetchNews() { }
        public void PlaySlideShow(bool play) { }
        public bool IsSlideshowPlaying() => false;
    }
}
