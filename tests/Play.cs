using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine's state is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Drives the game as the start does: its scenes, its commands, and the log it prints.
static class Play
{
    public static StringWriter Log;

    public static void Start(int scene)
    {
        Log = new StringWriter();
        Console.SetOut(Log);
        Do("release space", "release e", "release escape", "release mouse", "mouse 0 0");
        DragonProjectile.HP = 30;
        Engine.quit = false;
        Game.Start();
        if (scene == 1) Engine.Load(1);
        Engine.Frame();
    }

    public static void Do(params string[] commands)
    {
        foreach (string c in commands) Game.Command(c);
    }

    public static T Find<T>() => Game.Find<T>();
    public static GameObject Get(string name) => Engine.objects.FirstOrDefault(g => g.name == name);
    public static GameObject[] All(string name) => Engine.objects.Where(g => g.name == name).ToArray();
    public static string Look(Vector3 p) => FormattableString.Invariant($"look {p.x} {p.y} {p.z}");
    public static void Click() => Do("press mouse", "wait 0.02", "release mouse");

    // Runs frames until the condition holds, failing after the given game time.
    public static void Until(Func<bool> done, float seconds)
    {
        for (int i = 0; !done(); i++)
        {
            Assert.True(i * Engine.dt < seconds, "timed out");
            Engine.Frame();
        }
    }

    // Start, the intro, then the beam held on the dragon's middle until it is beaten.
    public static void BeatDragon()
    {
        Do("click start", "wait 3.6", "look 0 10 40", "press mouse");
        Until(() => Log.ToString().Contains("Win!"), 60);
        Do("release mouse");
    }

    // Then the walk to the sword, E, and the transition until the snowballs fly.
    public static void ToSnowballs()
    {
        BeatDragon();
        Do("move 0 1", "wait 3", "move 0 0", "press e", "wait 0.02", "release e", "wait 4.1");
    }

    // Walks on the ground toward the target until within the given distance of it.
    public static void WalkTo(Func<Vector3> target, float within)
    {
        Transform player = Get("Player").transform;
        Until(() =>
        {
            Vector3 d = target() - player.position;
            d.y = 0;
            Do(FormattableString.Invariant($"move {d.normalized.x} {d.normalized.z}"));
            return d.magnitude < within;
        }, 30);
        Do("move 0 0");
    }

    // Walks up behind the nearest ball within reach of the ground, looks at it and clicks; when that
    // picks a ball, walks up to the catcher, looks at it and throws it. Stops after n hits, or after
    // ten tries.
    public static void Catch(int n)
    {
        var catcher = Find<SnowBallCatcher>();
        Vector3 back = new Vector3(0, 0, 3);
        for (int i = 0; i < 10 && catcher.destroyedCount < n; i++)
        {
            Vector3 origin = Get("Player").transform.position + Vector3.up;
            Transform ball = All("SnowBall(Clone)").Where(b => Mathf.Abs(b.transform.position.y - origin.y) < 5)
                .OrderBy(b => Vector3.Distance(b.transform.position, origin)).First().transform;
            WalkTo(() => ball.position - back, 0.5f);
            Do(Look(ball.position));
            Click();
            if (All("SnowBall(Clone)").All(b => b.transform.parent is null)) continue;
            WalkTo(() => catcher.transform.position - back * 2, 0.5f);
            Do(Look(catcher.transform.position));
            Click();
            Do("wait 2");
        }
    }
}
