/*
 * Runs the scene as a console game. After one second it prints the screen, then each non-empty
 * input line presses space or clicks the named button, runs another second and prints again, until
 * input ends.
 */
using System;

public static class Program
{
    public static void Main()
    {
        GameScene scene = new GameScene();
        scene.Run(1f);
        Console.WriteLine(scene.Render());

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string command = line.Trim();
            if (command.Length == 0)
            {
                continue;
            }

            if (command == "space")
            {
                scene.PressSpace();
            }
            else if (!scene.Click(command))
            {
                Console.WriteLine($"({command}: no enabled button of that name in view)");
            }

            scene.Run(1f);
            Console.WriteLine(scene.Render());
        }
    }
}
