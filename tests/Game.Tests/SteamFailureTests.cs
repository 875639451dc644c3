/*
 * Raises each of three Steam failure callbacks in its own freshly booted world and expects every
 * one to make the engine request a quit. The half-second wait lets the boot run before the
 * callback is raised. The check just before raising proves the flag starts false, so the quit
 * comes from the callback and not from the boot.
 */
using System;
using Steamworks;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SteamFailureTests
    {
        [Fact]
        public void EachSteamFailureQuitsTheGame()
        {
            var failures = new Action[]
            {
                () => SteamStandIn.Raise(new SteamServersDisconnected_t()),
                () => SteamStandIn.Raise(new ClientGameServerDeny_t()),
                () => SteamStandIn.Raise(new IPCFailure_t())
            };
            foreach (var raise in failures)
            {
                using var world = new World();
                world.Host.Boot();
                world.Host.Wait(0.5f);
                Assert.False(Engine.QuitRequested);

                raise();
                world.Host.Wait(0.1f);

                Assert.True(Engine.QuitRequested);
            }
        }
    }
}
