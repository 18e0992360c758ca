/// <summary>The backend environment the program runs against, as the command-line tools name it.</summary>
public enum CommandLineEnvironmentEnum
{
    Local,
    Staging,
    Production,
    Daily
}
