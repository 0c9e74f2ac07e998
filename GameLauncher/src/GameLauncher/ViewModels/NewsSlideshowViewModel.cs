using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;

namespace GameLauncher.ViewModels;

public partial class NewsSlideshowViewModel : ObservableObject
{
    [ObservableProperty] private Bitmap news_Image;

    [ObservableProperty] private string news_Header = "";

    [ObservableProperty] private string news_Title = "";

    [ObservableProperty] private string news_SubTitle = "";

    [ObservableProperty] private string news_Date = "";

    [ObservableProperty] private string news_Content = "";

    [ObservableProperty] private string news_ButtonContent = "";

    [ObservableProperty] private bool news_Video_Visible;

    public NewsSlideshowViewModel()
    {
        News_Image = null;
        News_Header = "";
        News_Title = "";
        News_SubTitle = "";
        News_Date = "";
        News_Content = "";
        News_ButtonContent = "";
        News_Video_Visible = false;
    }
}
