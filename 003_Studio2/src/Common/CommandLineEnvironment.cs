/// <summary>The environment chosen at start (StudioRuntimeUnity.InitializeCore), for what runs beside the program.</summary>
public static class CommandLineEnvironment
{
    public static CommandLineEnvironmentEnum Environment { get; private set; } = CommandLineEnvironmentEnum.Production;

    public static void SetEnvironment(CommandLineEnvironmentEnum environment)
    {
        Environment = environment;
    }
}
