namespace Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;

public static class ChangeLogSchemas
{
    public static ChangeLogSchema Application { get; } = new(new ChangeLogSchemaType("ManicTime/Applications"));

    public static ChangeLogSchema Document { get; } = new(new ChangeLogSchemaType("ManicTime/Documents"));

    public static ChangeLogSchema ComputerUsage { get; } = new(new ChangeLogSchemaType("ManicTime/ComputerUsage"));

    public static ChangeLogSchema Tag { get; } = new(new ChangeLogSchemaType("ManicTime/Tags"));
}

public record ChangeLogSchema(ChangeLogSchemaType Type);

public record ChangeLogSchemaType(string Name);
