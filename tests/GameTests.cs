/*
 * Drives the game end to end through Play's command strings and checks what the scripts leave in
 * the stub records. It covers scene 0's hold-to-skip bar, then scene 1's intro, the beam fight
 * with the dragon, the sword pickup, the snowball phase and the mouse-circling finish. Each test
 * begins with Start, which resets the log, inputs, HP and quit flag. Checks measure game time
 * through waits and Until, and read the hint label, the captured console log, and objects found by
 * name or type.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Cinemachine;
using StarterAssets;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Play;

public class GameTests
{
    /// <summary>
    /// Several tests compare this against exact strings, so any rewording in the game breaks them.
    /// </summary>
    static string Hint => Find<MinigameManager>().hints.text;

    [Fact]
    public void HoldingSpaceFillsTheBarAndLoadsScene1()
    {
        Start(0);
        // Half a second of holding leaves the bar half full, which means it fills at one unit per
        // second. The further 0.6 s carries the hold past a full second, so scene 1 has loaded by
        // the release.
        Do("press space", "wait 0.5");
        Assert.Equal(0.5f, Find<Image>().fillAmount, 2);
        Do("wait 0.6", "release space");
        Assert.Equal(1, Engine.scene);
    }

    [Fact]
    public void ASkipPromptHidesThreeSecondsAfterTheBarDrains_OnlyIfItStaysDrained()
    {
        Start(0);
        Do("wait 3.1");
        Assert.False(Get("SkipPrompt").activeSelf); // not pressed since the scene began
        // The second press comes 2.9 s after the first release, just inside three seconds, so the
        // prompt must still show 3.2 s after that release. Each hold lasts only 0.2 s, far too
        // short to fill the bar.
        Do("press space", "wait 0.2", "release space", "wait 2.9", "press space", "wait 0.2", "release space", "wait 0.1");
        Assert.True(Get("SkipPrompt").activeSelf); // pressed again during the wait
        // Three seconds after the last release with no press, the prompt hides and the bar has
        // drained to 0 without a scene change.
        Do("wait 3");
        Assert.False(Get("SkipPrompt").activeSelf);
        Assert.Equal(0, Find<Image>().fillAmount);
        Assert.Equal(0, Engine.scene);
    }

    [Fact]
    public void StartRunsTheIntroThenTheFight_VolumeEscapeAndExitWork()
    {
        Start(1);
        Do("click start", "wait 0.6");
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.False(Find<MinigameManager>().fog.loop || Find<MinigameManager>().snow.loop);
        Assert.Contains("Start", Get("Robot").GetComponent<Animator>().triggers);
        Assert.Equal(0, Get("Player").transform.position.y);
        Assert.False(Find<DragonFlightController>().gameObject.activeSelf);
        Do("wait 3");
        Assert.True(Find<DragonFlightController>().gameObject.activeSelf);
        Assert.True(Find<ConeDestroyer>().enabled);
        Assert.Equal("Выкачайте энергию из уязвимых сегментов", Hint);

        Do("volume 0.3");
        Assert.All(Find<MinigameManager>().audioSources, a => Assert.Equal(0.3f, a.volume));

        // Escape followed by start reloads the scene. The manager kept from before must then
        // compare equal to null, and the static Instance must name the manager found afterwards.
        var first = Find<MinigameManager>();
        Do("press escape", "wait 0.02", "release escape", "click start", "wait 0.1");
        Assert.True(first == null);
        Assert.Same(Find<MinigameManager>(), MinigameManager.Instance);
        Assert.Equal("Победите драокна", Hint);
        Do("click exit");
        Assert.True(Engine.quit);
    }

    [Fact]
    public void TheDragonFliesInItsBandWithItsBodyFollowingAndShootsGrowingVolleys()
    {
        Start(1);
        Do("click start", "wait 3.6");
        var dragon = Find<DragonFlightController>();
        // At 6.6 s after the click, the target must be one of the first three body segments and
        // carry targetColor.
        Do("wait 3");
        Transform target = dragon.CurrentTarget;
        Assert.Contains(target, dragon.bodySegments.Take(3));
        Assert.Equal(dragon.targetColor, target.GetComponent<Renderer>().material.GetColor("_BaseColor"));
        float low = 99, high = 0;
        // The loop takes forty one-second samples. The head must stay within maxRadius + 8 of the
        // dragon's root, and each segment must trail the one ahead of it (the head first) at 1 to
        // segmentSpacing + 0.3.
        for (int s = 0; s < 40; s++)
        {
            Do("wait 1");
            Vector3 head = dragon.head.position;
            low = System.Math.Min(low, head.y);
            high = System.Math.Max(high, head.y);
            Assert.True(Vector3.Distance(head, dragon.transform.position) < dragon.maxRadius + 8, $"{head}");
            Transform ahead = dragon.head;
            foreach (Transform segment in dragon.bodySegments)
            {
                Assert.InRange(Vector3.Distance(ahead.position, segment.position), 1f, dragon.segmentSpacing + 0.3f);
                ahead = segment;
            }
        }
        // low and high start at 99 and 0, so the first sample replaces both. The head must then
        // have gone more than 2 below and 2 above yMed.
        Assert.True(low < dragon.yMed - 2 && high > dragon.yMed + 2, $"{low} {high}");
        Assert.True(Get("Warning").activeSelf);
        // The bonus totals are parsed from the log in order. Matching their sorted copy means no
        // total falls below the one before it, and at least five must appear within 46.6 s.
        int[] bonuses = Regex.Matches(Log.ToString(), @"Всего бонусов: (\d+)").Select(m => int.Parse(m.Groups[1].Value)).ToArray();
        Assert.True(bonuses.Length >= 5);
        Assert.Equal(bonuses.OrderBy(b => b), bonuses);
    }

    [Fact]
    public void ProjectilesSpreadFromTheTailThenHitAStillPlayer()
    {
        Start(1);
        Do("click start", "wait 3.6");
        Until(() => All("Fireball(Clone)").Length > 0, 8);
        GameObject[] volley = All("Fireball(Clone)");
        Do("wait 0.3");
        // The player never moves in this test. Just 0.3 s after the first fireball exists, no two
        // fireballs in the volley share a position.
        Assert.Equal(volley.Length, volley.Select(p => p.transform.position).Distinct().Count());
        Until(() => volley.All(p => p == null), 10);
        // Starting from 30, HP must have lost at least one point per fireball, with the first hit
        // logged at 29.
        Assert.True(DragonProjectile.HP <= 30 - volley.Length);
        Assert.Contains("HP: 29", Log.ToString());
        Assert.NotEmpty(All("Splash(Clone)"));
    }

    [Fact]
    public void TheBeamWearsDownThreeSegmentsThenTheHeadAndWins()
    {
        Start(1);
        Do("click start", "wait 3.6", "look 0 10 40", "press mouse", "wait 0.2");
        var dragon = Find<DragonFlightController>();
        Assert.Equal(0.7f, Get("Player").GetComponent<Animator>().GetLayerWeight(1), 3);
        Assert.True(Get("BeamCone").activeSelf && Get("Player").GetComponent<ThirdPersonController>().isAiming);
        Find<ConeDestroyer>().visualCone = null; // optional: the win goes on without it
        // HP is dropped to 10 so that finding at least 30 after the first target falls shows that
        // the beam refills it.
        DragonProjectile.HP = 10;
        Transform first = dragon.CurrentTarget;
        Until(() => dragon.CurrentTarget != first, 3);
        Assert.True(DragonProjectile.HP >= 30); // kept full while the beam holds the dragon
        Assert.Equal(0, Find<ConeDestroyer>().hpSegments[0].value);
        Assert.Equal(new Color(0.2f, 0.6f, 0.3f), first.GetComponent<Renderer>().material.GetColor("_BaseColor"));
        Assert.Equal("Уязвимое место изменилось", Hint);
        // Two more body segments must each give way within 10 s before the head becomes the
        // target.
        for (int beaten = 1; beaten < 3; beaten++)
        {
            Assert.NotEqual(dragon.head, dragon.CurrentTarget);
            Transform t = dragon.CurrentTarget;
            Until(() => dragon.CurrentTarget != t, 10);
        }
        Assert.Equal(dragon.head, dragon.CurrentTarget);
        Assert.Equal("Уязвимое место - голова", Hint);
        Until(() => Log.ToString().Contains("Win!"), 20);
        Assert.Contains("Объект уничтожен! Счет: 1", Log.ToString());
        Assert.False(Find<ConeDestroyer>().enabled || Get("Player").GetComponent<ThirdPersonController>().isAiming);
        Assert.True(Get("Sword").activeSelf);
        Assert.Equal("Унаследуйте оружие прошлого (кнопка E рядом с объектом)", Hint);

        // After the win and the release of the mouse, 10 s must bring the head over 100 units
        // nearer awayPoint, with no new Залп lines in the log.
        float away = Vector3.Distance(dragon.head.position, dragon.awayPoint.position);
        int volleys = Regex.Matches(Log.ToString(), "Залп").Count;
        Do("release mouse", "wait 10");
        Assert.True(Vector3.Distance(dragon.head.position, dragon.awayPoint.position) < away - 100);
        Assert.Equal(volleys, Regex.Matches(Log.ToString(), "Залп").Count);
    }

    [Fact]
    public void TheBeamDestroysProjectilesInTheCone_EachGivesOneHp()
    {
        Start(1);
        Do("click start", "wait 3.6", "look 0 -100 -3", "press mouse"); // down, at the player's feet
        var cone = Find<ConeDestroyer>();
        Until(() => cone.destroyedCount > 0, 30);
        Assert.Contains("Объект уничтожен! Счет: 1", Log.ToString());
        // HP starts at 30, gains one per destroyed projectile and loses one per Shot line in the
        // log.
        Assert.Equal(30 + cone.destroyedCount - Regex.Matches(Log.ToString(), "Shot").Count, DragonProjectile.HP);
    }

    [Fact]
    public void BeamProgressSurvivesLettingGo_AndLookingAwayDoesNotWearTheTarget()
    {
        Start(1);
        // Aiming at -40 on z points away from the dragon, so 8 s of beam leave the first segment's
        // bar full.
        Do("click start", "wait 3.6", "look 0 10 -40", "press mouse", "wait 8");
        Slider bar = Find<ConeDestroyer>().hpSegments[0];
        Assert.Equal(1, bar.value);

        // Then 1.2 s on the dragon and 1 s released leave the bar at 0.2 to 0.6, so the wear is
        // kept after letting go. Pressing again empties the bar within 1.2 s.
        Do("look 0 10 40", "wait 1.2", "release mouse", "wait 1");
        float left = bar.value;
        Assert.InRange(left, 0.2f, 0.6f);
        Do("press mouse", "wait 0.1");
        Assert.True(bar.value < left);
        Until(() => bar.value == 0, 1.2f);
    }

    [Fact]
    public void TheHpBarShowsHpOver30_AndDeathRefillsAndPlays_ReloadLoadsScene1()
    {
        Start(1);
        // 15 of 30 HP shows as 0.5 on the bar.
        DragonProjectile.HP = 15;
        Do("wait 0.02");
        Assert.Equal(0.5f, Get("HPBar").GetComponent<Slider>().value);
        // Reaching 0 refills HP to 30 within one frame and starts the death animation. The
        // reloaded scene's Animation is not playing.
        DragonProjectile.HP = 0;
        Do("wait 0.02");
        Assert.Equal(30, DragonProjectile.HP);
        Assert.True(Find<Animation>().isPlaying);
        var old = Find<ReloadScene>();
        Do("click reload", "wait 0.02");
        Assert.True(old == null);
        Assert.False(Find<Animation>().isPlaying);
    }

    [Fact]
    public void ESwordPickupOnlyNearTheSword_ThenTheSnowballsComeAfterTheTransition()
    {
        Start(1);
        BeatDragon();
        // E at the spot where the fight ends does nothing. Three seconds of walking forward bring
        // the player close enough for E to take the sword.
        Do("press e", "wait 0.02", "release e");
        Assert.True(Get("Sword").activeSelf); // too far
        Do("move 0 1", "wait 3", "move 0 0", "press e", "wait 0.02", "release e");
        Assert.False(Get("Sword").activeSelf || Get("InteractPrompt").activeSelf);
        Assert.True(Find<SnowBallPicker>().enabled);
        Assert.Equal("Отправляйте шары обратно в дракона (ЛКМ для захвата)", Hint);
        // The catcher is still inactive 3.9 s after the pickup. By 0.2 s later the cutscene has
        // ended and exactly spawnCount snowballs exist.
        Do("wait 3.9");
        Assert.False(Find<SnowBallCatcher>().gameObject.activeSelf);
        Do("wait 0.2");
        Assert.Contains("Катсцена кончена: Снежки!", Log.ToString());
        Assert.Equal(Find<SnowBallCatcher>().spawnCount, All("SnowBall(Clone)").Length);
    }

    [Fact]
    public void SnowballsFlyStraightAtTheirStartSpeedOnABouncyMaterial_ABoostEasesBack()
    {
        Start(1);
        ToSnowballs();
        foreach (GameObject ball in All("SnowBall(Clone)"))
        {
            var rb = ball.GetComponent<Rigidbody>();
            var cb = ball.GetComponent<ChaosBall>();
            PhysicsMaterial m = ball.GetComponent<Collider>().material;
            Assert.False(rb.useGravity);
            Assert.True(m.bounciness == 1 && m.bounceCombine == PhysicsMaterialCombine.Maximum);
            Assert.True(m.dynamicFriction == 0 && m.staticFriction == 0 && m.frictionCombine == PhysicsMaterialCombine.Minimum);
            Assert.InRange(cb.speed, 0.5f, 1f);
            Assert.Equal(cb.speed, rb.linearVelocity.magnitude, 3);
        }
        var boosted = All("SnowBall(Clone)")[0].GetComponent<ChaosBall>();
        // Boosting to 3 and waiting 0.02 s gives 2.98, a loss of 0.02. So the speed eases back at
        // one unit per second, and the velocity is rescaled to match.
        boosted.speed = 3;
        Do("wait 0.02");
        Assert.Equal(2.98f, boosted.speed, 3);
        Assert.Equal(2.98f, boosted.GetComponent<Rigidbody>().linearVelocity.magnitude, 3);
    }

    [Fact]
    public void AClickPicksABallInTheConeIntoTheHand_TheNextThrowsItAlongTheCamera()
    {
        Start(1);
        ToSnowballs();
        Do("look 0 1 -20");
        Click();
        Assert.DoesNotContain(All("SnowBall(Clone)"), b => b.transform.parent != null); // none behind
        // The ball nearest the player is looked at and clicked, which makes it a kinematic child
        // of Hand with its collider and ChaosBall disabled.
        GameObject ball = All("SnowBall(Clone)").OrderBy(b => Vector3.Distance(b.transform.position, Get("Player").transform.position)).First();
        Do(Look(ball.transform.position));
        Click();
        GameObject held = All("SnowBall(Clone)").Single(b => b.transform.parent != null);
        Assert.Equal(Get("Hand").transform, held.transform.parent);
        Assert.True(held.GetComponent<Rigidbody>().isKinematic);
        Assert.False(held.GetComponent<Collider>().enabled || held.GetComponent<ChaosBall>().enabled);
        float speed = held.GetComponent<ChaosBall>().speed;

        Do("move 1 0", "wait 0.5", "move 0 0");
        Assert.Equal(Get("Hand").transform.position + new Vector3(0, 0.5f, 1.5f), held.transform.position);
        Do("look 0 1 14");
        // The next click releases the ball with its collider and script back on. It flies within
        // 0.1 degrees of the camera's forward at three times the speed it had when picked.
        Click();
        Assert.Null(held.transform.parent);
        Assert.True(held.GetComponent<Collider>().enabled && held.GetComponent<ChaosBall>().enabled);
        Vector3 velocity = held.GetComponent<Rigidbody>().linearVelocity;
        Assert.True(Vector3.Angle(velocity, Camera.main.transform.forward) < 0.1f);
        Assert.Equal(3 * speed, velocity.magnitude, 1);
    }

    [Fact]
    public void ThrownBallsAreCountedUntilTheCatcherIsReady_ABallAtItsBaseSpeedIsNot()
    {
        Start(1);
        ToSnowballs();
        var catcher = Find<SnowBallCatcher>();
        GameObject drifting = All("SnowBall(Clone)")[0];
        // A ball placed 4 above the catcher and falling at 1 unit per second survives 1 s there
        // and is not counted.
        drifting.transform.position = catcher.transform.position + new Vector3(0, 4, 0);
        drifting.GetComponent<Rigidbody>().linearVelocity = new Vector3(0, -1, 0);
        Do("wait 1");
        Assert.True(drifting != null);
        Assert.Equal(0, catcher.destroyedCount);

        Catch(3);
        Assert.Equal(3, catcher.destroyedCount);
        Assert.Contains("Снежки собраны! Переход к мини-игре.", Log.ToString());
        Assert.Equal("Добейте дракона (кнопка E рядом с ним)", Hint);
        Assert.Equal(catcher.groundPos, catcher.transform.position);
    }

    [Fact]
    public void RunningOutOfCollectionTimeFails()
    {
        Start(1);
        ToSnowballs();
        Do("wait 90");
        Assert.Contains("Время вышло! Поиск провален.", Log.ToString());
        Assert.Equal("Вы проиграли", Hint);
        Assert.Empty(All("SnowBall(Clone)"));
    }

    [Fact]
    public void CirclingTheMouseTenTimesWinsTheFinishingMinigame_ATimeoutAllowsARetry()
    {
        Start(1);
        ToSnowballs();
        var catcher = Find<SnowBallCatcher>();
        Catch(3);
        WalkTo(() => catcher.transform.position, 2.5f);
        // The move input and the mouse position, 200 right of (960, 540), are set before E. After
        // E the move input must be zero.
        Do("move 1 0", "mouse 1160 540", "press e", "wait 0.02", "release e");
        var fov = catcher.minigameCamera.GetComponent<CinemachineVirtualCamera>();
        var tpc = Find<ThirdPersonController>();
        Assert.Equal("Сделайте 10 оборотов мышью", Hint);
        Assert.True(Cursor.visible && Cursor.lockState == CursorLockMode.None);
        Assert.False(tpc.enabled);
        Assert.Equal(Vector2.zero, Find<StarterAssetsInputs>().move);
        Assert.Equal(60, fov.m_Lens.FieldOfView);

        // Each sequence visits four points 200 from (960, 540), which makes one full circle; back
        // runs the circle in reverse.
        string[] quarter = { "mouse 960 740", "mouse 760 540", "mouse 960 340", "mouse 1160 540" };
        string[] back = { "mouse 960 340", "mouse 760 540", "mouse 960 740", "mouse 1160 540" };
        // Two circles raise the field of view from 60 to 66, that is 3 per circle. Two reverse
        // circles bring it back to 60.
        foreach (string m in quarter.Concat(quarter)) Do(m, "wait 0.02");
        Assert.Equal(66, fov.m_Lens.FieldOfView, 1);
        foreach (string m in back.Concat(back)) Do(m, "wait 0.02");
        Assert.Equal(60, fov.m_Lens.FieldOfView, 1); // circling back undoes the progress
        // Ten seconds without finishing lose the minigame and return control to the player. E then
        // restarts it.
        Do("wait 10");
        Assert.Equal("Вы проиграли", Hint);
        Assert.True(tpc.enabled);

        Do("press e", "wait 0.02", "release e");
        // Eleven circles, one more than needed, end at 90, which is 60 + 10 × 3, on both the
        // virtual and the real camera.
        for (int turn = 0; turn < 11; turn++) foreach (string m in quarter) Do(m, "wait 0.02");
        Assert.Equal("Победа!", Hint);
        Assert.Equal(90, fov.m_Lens.FieldOfView);
        Assert.Equal(90, catcher.minigameCamera.GetComponent<Camera>().fieldOfView);
        Assert.Equal(1, Get("Player").GetComponent<Animator>().normalizedTime);
        Assert.Contains("Миссия лучевая сестра закончена: Снежки пойманы!", Log.ToString());
        Assert.False(Find<MinigameManager>().colliderDragon.enabled);
        float y = Get("DragonWingL").transform.position.y;
        Do("wait 0.5");
        Assert.True(Get("DragonWingL").transform.position.y < y - 1);
    }

    [Fact]
    public void TheRigFollowsThePlayer_TheCrystalSpins_TheFallEventPlaysTheSound()
    {
        Start(1);
        Vector3 facing = Get("Crystal").transform.forward;
        // The player moves for one second, stands still for one, then the fall event fires. The
        // player ends at (2, 2, 0) with the rig at the same point.
        Do("move 1 0", "wait 1", "move 0 0", "wait 1", "fall");
        Assert.Equal(Get("Player").transform.position, Get("CameraRig").transform.position);
        Assert.Equal(new Vector3(2, 2, 0), Get("Player").transform.position);
        Assert.Equal(90, Vector3.Angle(facing, Get("Crystal").transform.forward), 1); // 45 degrees a second
        Assert.True(Get("FallSound").GetComponent<AudioSource>().isPlaying);
    }
}
