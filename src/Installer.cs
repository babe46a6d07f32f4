using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

public static class Installer
{
    // Extract the embedded setup program into a fresh temporary folder.
    static string Payload()
    {
        string folder = Path.Combine(Path.GetTempPath(), "Lorsanex-setup-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        string path = Path.Combine(folder, "install.exe");
        using (Stream source = Assembly.GetExecutingAssembly().GetManifestResourceStream("installer"))
        using (FileStream target = File.Create(path)) source.CopyTo(target);
        return path;
    }

    // Run the setup program silently, wait for it and return its exit status.
    static int Install(string file, string target, bool isolated)
    {
        Process process = Process.Start(new ProcessStartInfo(file, "/S " + (isolated ? "/TEST " : "") + "/D=" + target) { UseShellExecute = false, CreateNoWindow = true });
        process.WaitForExit();
        return process.ExitCode;
    }

    static BitmapImage Bitmap(string name)
    {
        BitmapImage image = new BitmapImage();
        image.BeginInit();
        image.StreamSource = Assembly.GetExecutingAssembly().GetManifestResourceStream(name);
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.EndInit();
        return image;
    }

    static string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "AutoBooks");

    // The setup process runs on a thread-pool thread so the window stays responsive.
    [STAThread]
    public static int Main(string[] args)
    {
        bool silent = false, isolated = false; string payload = null;
        foreach (string argument in args)
        {
            if (argument == "/S") silent = true;
            if (argument == "/TEST") isolated = true;
            if (argument.StartsWith("/D=")) folder = Path.GetFullPath(argument.Substring(3));
        }

        // Without an explicit folder, reuse the one a previous install recorded.
        if (!Array.Exists(args, argument => argument.StartsWith("/D=")))
        using (RegistryKey current = Registry.CurrentUser.OpenSubKey(@"Software\AutoBooks"))
            if (current != null && current.GetValue("InstallDirectory") is string) folder = (string)current.GetValue("InstallDirectory");

        if (silent)
        {
            try
            {
                payload = Payload();
                return Install(payload, folder, isolated);
            }
            catch
            {
                return 1;
            }
            finally
            {
                if (payload != null) try { Directory.Delete(Path.GetDirectoryName(payload), true); } catch { }
            }
        }

        Application application = new Application();
        string xaml = @"<Window xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' Title='Install Lorsanex' Width='760' Height='500' WindowStartupLocation='CenterScreen' ResizeMode='NoResize' WindowStyle='None' AllowsTransparency='True' Background='Transparent' FontFamily='Segoe UI' Foreground='#102A47'>
      <Window.Resources><Style TargetType='Button'><Setter Property='Cursor' Value='Hand'/><Setter Property='FontSize' Value='14.5'/><Setter Property='FontWeight' Value='SemiBold'/><Setter Property='Padding' Value='26,13'/><Setter Property='Template'><Setter.Value><ControlTemplate TargetType='Button'><Border Background='{TemplateBinding Background}' CornerRadius='24' Padding='{TemplateBinding Padding}'><ContentPresenter HorizontalAlignment='Center'/></Border></ControlTemplate></Setter.Value></Setter></Style></Window.Resources>
      <Border CornerRadius='22' Background='#F4F7FB' BorderBrush='#DCE6F2' BorderThickness='1'><Grid><Grid.ColumnDefinitions><ColumnDefinition Width='292'/><ColumnDefinition Width='*'/></Grid.ColumnDefinitions>
      <Border x:Name='Sky' Margin='12' CornerRadius='16' Background='#1A63D8'/>
      <Border Margin='12' CornerRadius='16'><Border.Background><LinearGradientBrush StartPoint='0,0' EndPoint='0,1'><GradientStop Color='#3303226E' Offset='0'/><GradientStop Color='#0003226E' Offset='0.45'/><GradientStop Color='#C2031E5F' Offset='1'/></LinearGradientBrush></Border.Background>
        <StackPanel VerticalAlignment='Bottom' Margin='28,0,24,28'><TextBlock x:Name='Tagline' Text='An AI agent&#10;for accounting.' FontFamily='Georgia' FontSize='31' LineHeight='33' Foreground='White'/><TextBlock Text='Excel  ·  Word  ·  QuickBooks Online' FontSize='12' FontWeight='SemiBold' Foreground='#E0FFFFFF' Margin='0,14,0,0'/></StackPanel></Border>
      <Grid Grid.Column='1'><Grid.RowDefinitions><RowDefinition Height='58'/><RowDefinition Height='*'/><RowDefinition Height='52'/></Grid.RowDefinitions>
      <Grid Margin='32,14,18,0'><StackPanel Orientation='Horizontal' VerticalAlignment='Center'><Image x:Name='Logo' Width='26' Height='26' Margin='0,0,9,0'/><TextBlock Text='Lorsanex' FontWeight='Bold' FontSize='17' VerticalAlignment='Center' Margin='0,0,0,1'/></StackPanel><Button x:Name='Close' Content='×' HorizontalAlignment='Right' Background='Transparent' Foreground='#4B607A' FontWeight='Normal' Padding='12,0' FontSize='24'/></Grid>
      <StackPanel Grid.Row='1' VerticalAlignment='Center' Margin='32,0,44,0'><TextBlock x:Name='Heading' Text='Install Lorsanex.' FontFamily='Georgia' FontSize='44' LineHeight='46' Margin='0,0,0,14'/><TextBlock x:Name='Description' Text='It works in Excel, Word and QuickBooks Online on this PC, and shows you its plan before it starts.' TextWrapping='Wrap' FontSize='15' Foreground='#4B607A' LineHeight='23'/>
      <StackPanel x:Name='Location' Margin='0,22,0,0'><TextBlock Text='INSTALL TO' FontSize='11' FontWeight='SemiBold' Foreground='#0969DF' Margin='0,0,0,8'/><Border CornerRadius='12' BorderBrush='#D3DEEA' BorderThickness='1' Background='White' Padding='8,4'><TextBox x:Name='Folder' FontSize='12' Padding='4,6' BorderThickness='0' Background='Transparent' Foreground='#102A47'/></Border></StackPanel>
      <ProgressBar x:Name='Progress' Height='4' Margin='0,22,0,0' Foreground='#0969DF' Background='#E1EAF4' BorderThickness='0' IsIndeterminate='True' Visibility='Collapsed'/><TextBlock x:Name='Status' Text='Installs for your Windows account only. No administrator needed.' FontSize='12' Foreground='#5C6F88' TextWrapping='Wrap' Margin='0,14,0,20'/><Button x:Name='Install' Content='Install   →' Background='#102A47' Foreground='White' HorizontalAlignment='Left'/></StackPanel>
      <Border Grid.Row='2' BorderBrush='#E1E8F1' BorderThickness='0,1,0,0' Margin='32,0,32,0'><StackPanel Orientation='Horizontal' VerticalAlignment='Center'><TextBlock x:Name='Step1' Text='1   Install' FontSize='12' Margin='0,0,26,0'/><TextBlock x:Name='Step2' Text='2   Sign in with Google' FontSize='12' Margin='0,0,26,0'/><TextBlock x:Name='Step3' Text='3   Connect your browser' FontSize='12'/></StackPanel></Border></Grid></Grid></Border></Window>";
        Window window = (Window)System.Windows.Markup.XamlReader.Parse(xaml);
        Action<int> steps = current => { for (int number = 1; number <= 3; number++) { TextBlock label = (TextBlock)window.FindName("Step" + number); label.FontWeight = number == current ? FontWeights.SemiBold : FontWeights.Normal; label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString(number < current ? "#1F7A4D" : number == current ? "#102A47" : "#8597AD")); label.Text = (number < current ? "✓   " : number + "   ") + label.Text.Substring(4); } };
        Action finished = () => {
            ((TextBlock)window.FindName("Heading")).Text = "You’re all set.";
            ((TextBlock)window.FindName("Description")).Text = "Open Lorsanex and sign in with Google. Then add the browser extension from the account panel, so Lorsanex can work in QuickBooks Online.";
            ((TextBlock)window.FindName("Status")).Text = "Installed. Your account and existing work stay with you.";
            ((StackPanel)window.FindName("Location")).Visibility = Visibility.Collapsed;
            ((Button)window.FindName("Install")).Content = "Open Lorsanex   →";
            steps(2);
        };
        Action installing = () => {
            ((TextBlock)window.FindName("Heading")).Text = "Installing…";
            ((TextBlock)window.FindName("Status")).Text = "Installing the app and its browser extension…";
            ((ProgressBar)window.FindName("Progress")).Visibility = Visibility.Visible;
            ((UIElement)window.FindName("Location")).IsEnabled = false;
            ((Button)window.FindName("Install")).Visibility = Visibility.Collapsed;
        };
        steps(1);
        ((Image)window.FindName("Logo")).Source = Bitmap("logo");
        ((Border)window.FindName("Sky")).Background = new ImageBrush(Bitmap("sky")) { Stretch = Stretch.UniformToFill };
        try
        {
            // Unpack the embedded serif typeface to a temporary folder and
            // use it for the heading and the tagline.
            string fonts = Path.Combine(Path.GetTempPath(), "Lorsanex-setup-fonts");
            Directory.CreateDirectory(fonts);
            using (Stream source = Assembly.GetExecutingAssembly().GetManifestResourceStream("serif"))
            using (FileStream target = File.Create(Path.Combine(fonts, "Newsreader-Display.ttf"))) source.CopyTo(target);
            FontFamily serif = new FontFamily(new Uri(fonts + Path.DirectorySeparatorChar), "./#Newsreader Display");
            ((TextBlock)window.FindName("Heading")).FontFamily = serif;
            ((TextBlock)window.FindName("Tagline")).FontFamily = serif;
        }
        catch { }
        Button button = (Button)window.FindName("Install");
        Button close = (Button)window.FindName("Close");
        TextBox input = (TextBox)window.FindName("Folder");
        input.Text = folder;
        TextBlock status = (TextBlock)window.FindName("Status");
        TextBlock heading = (TextBlock)window.FindName("Heading");
        ProgressBar progress = (ProgressBar)window.FindName("Progress");
        bool running = false, done = false;
        close.Click += delegate { window.Close(); };
        window.Closing += delegate (object sender, CancelEventArgs eventArgs) { if (running) eventArgs.Cancel = true; };
        window.MouseLeftButtonDown += delegate (object sender, MouseButtonEventArgs eventArgs) { if (eventArgs.OriginalSource is Grid || eventArgs.OriginalSource is TextBlock || eventArgs.OriginalSource is Border) window.DragMove(); };

        button.Click += async delegate
        {
            if (done)
            {
                Process.Start(new ProcessStartInfo(Path.Combine(folder, "AutoBooks.exe")) { UseShellExecute = true });
                window.Close(); return;
            }
            try
            {
                folder = Path.GetFullPath(input.Text);
                if (folder == Path.GetPathRoot(folder) || !Path.IsPathRooted(folder)) throw new Exception("Choose an application folder.");
                running = true; button.IsEnabled = false; close.IsEnabled = false; input.IsEnabled = false; installing();
                int exitCode = await Task.Run(delegate { payload = Payload(); return Install(payload, folder, isolated); });
                if (exitCode != 0) throw new Exception("Installation could not finish. Close Lorsanex if it is open, then try again.");
                done = true;
                finished();
            }
            catch (Exception error)
            {
                status.Text = error.Message; heading.Text = "Let’s try that again."; input.IsEnabled = true; button.Content = "Try again   →";
                ((UIElement)window.FindName("Location")).IsEnabled = true;
            }
            finally
            {
                running = false; button.IsEnabled = true; button.Visibility = Visibility.Visible; close.IsEnabled = true; progress.Visibility = Visibility.Collapsed;
                if (payload != null) try { Directory.Delete(Path.GetDirectoryName(payload), true); } catch { }
            }
        };
        application.Run(window);
        return done ? 0 : 1;
    }
}
