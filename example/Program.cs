using System;
using Magic.Helpers;
using UnityEngine;

// The start: builds one small room as the game's scenes do, then runs the player loop a few seconds
public static class Program
{
    public static void Main()
    {
        EngineLoop.Reset();

        GameObject floor = new GameObject("Floor");
        floor.AddComponent<BoxCollider2D>().size = new Vector2(40f, 1f);
        floor.transform.position = new Vector3(0f, -0.5f, 0f);

        GameObject player = new GameObject("Player");
        player.transform.position = new Vector3(0f, 3f, 0f);
        Rigidbody2D body = player.AddComponent<Rigidbody2D>();
        player.AddComponent<BoxCollider2D>().size = Vector2.one;

        MagicUtility.RunAfter(() => Console.WriteLine($"{Time.time:0.00}s delayed event: the player is at y={player.transform.position.y:0.00}"), 0.7f);

        float lastPrint = 0f;
        while (Time.time < 3f)
        {
            EngineLoop.Step();
            if (Time.time - lastPrint >= 0.5f)
            {
                lastPrint = Time.time;
                Console.WriteLine($"{Time.time:0.00}s player at ({player.transform.position.x:0.00}, {player.transform.position.y:0.00}) velocity y={body.velocity.y:0.00}");
            }
        }
        Console.WriteLine("done");
    }
}
