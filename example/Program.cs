using System;

/// <summary>The start: loads the house and plays it from commands typed on standard input, one a line.</summary>
public static class Program
{
    public static void Main()
    {
        Console.OutputEncoding = System.Text.Encoding.UTF8;
        var host = new Host();
        host.Start();
        string line;
        while ((line = Console.ReadLine()) != null) host.Execute(line);
    }
}
