/*
 * Builds the survivor's visual effects in code and adds a few components that drive them at
 * runtime. LeeTechFx holds static factories: Soft lazily derives a cached soft-dot material from
 * the glow material, Flames and Trail attach particle systems and trail renderers under a given
 * transform, and the other helpers combine these on the hands, on a travelling burst, or on parts
 * found through the body's child locator. LeeAirCannonMover, LeeFireball and LeeNightGuyFx move
 * their own host objects, then stop their child particle systems or let the trails fade before
 * destroying themselves. LeeGateSteam reacts to SetGate calls and to per-frame charging state.
 * LeeGuard's flags only take effect after InstallHooks has registered its
 * HealthComponent.TakeDamage hook.
 */
using RoR2;
using RoR2.Projectile;
using RockLeeMod.Survivors.Lee.SkillStates;
using SurvivorFramework.Ninja;
using UnityEngine;

namespace RockLeeMod.Survivors.Lee.Components
{
    // Procedural effects built from the survivor's glow material: trails, additive flame particles and
    // travelling bursts.
    internal static class LeeTechFx
    {
        /// <summary>
        /// Shared by every flame renderer. Unity's null check means a destroyed material counts as
        /// missing, so it is rebuilt on the next call.
        /// </summary>
        private static Material soft;

        public static Material Soft()
        {
            if (soft)
            {
                return soft;
            }

            Material glow = LeeSurvivor.GlowMaterial;
            // Nothing is cached on this path, so a later call tries again once the glow material
            // exists. Until then callers get null.
            if (!glow)
            {
                return null;
            }

            // a soft round particle from a radial alpha fall-off
            Texture2D tex = new Texture2D(32, 32, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                name = "texLeeSoft"
            };
            for (int y = 0; y < 32; y++)
            {
                for (int x = 0; x < 32; x++)
                {
                    // Maps each pixel centre into -1..1: x=0 gives -0.96875, x=31 gives 0.96875.
                    // The alpha exp(-3.5·r²) is about 1 at the centre, about 0.037 at an edge
                    // midpoint and about 0.0014 in a corner, so the square reads as a round dot.
                    float nx = (x + 0.5f) / 32f * 2f - 1f;
                    float ny = (y + 0.5f) / 32f * 2f - 1f;
                    tex.SetPixel(x, y, new Color(1f, 1f, 1f, Mathf.Exp(-(nx * nx + ny * ny) * 3.5f)));
                }
            }
            // No mipmaps. The second argument drops the CPU copy, so the texture can't be written
            // with SetPixel after this.
            tex.Apply(false, true);

            // Copies the glow material's shader and settings and swaps in only the dot texture.
            soft = new Material(glow)
            {
                name = "matLeeSoft",
                mainTexture = tex
            };
            return soft;
        }

        // Chakra aura colours follow the gate level; with no gate open the aura is blue.
        public static void AuraFor(NinjaChakraAura aura, int gate)
        {
            // A missing aura makes this a no-op.
            if (!aura)
            {
                return;
            }
            if (gate <= 0)
            {
                aura.SetColors(new Color(0.62f, 0.88f, 1f), new Color(0.35f, 0.65f, 1f), new Color(0.18f, 0.45f, 1f));
                return;
            }

            // Gate is at least 1 here. The clamp makes gates past the end of GateColors reuse the
            // last colour. The three colours are the base tinted 45% toward white, the base, and
            // the base at half brightness with alpha 1. For example, (1,0.2,0) gives
            // (1,0.56,0.45), (1,0.2,0) and (0.5,0.1,0).
            Color c = LeeGates.GateColors[Mathf.Clamp(gate, 0, LeeGates.GateColors.Length - 1)];
            aura.SetColors(Color.Lerp(c, Color.white, 0.45f), c, new Color(c.r * 0.5f, c.g * 0.5f, c.b * 0.5f));
        }

        /// <summary>
        /// Adds a child trail under parent and returns its renderer; destroying parent removes it
        /// too. Width tapers from width to 0 along the trail. Alpha goes from head.a, to 0.6·tail.a
        /// at the middle, to 0 at the end. The trail uses the glow material itself, not Soft.
        /// </summary>
        public static TrailRenderer Trail(Transform parent, float time, float width, Color head, Color tail)
        {
            GameObject g = new GameObject("LeeTrail");
            g.transform.SetParent(parent, false);
            TrailRenderer tr = g.AddComponent<TrailRenderer>();
            tr.sharedMaterial = LeeSurvivor.GlowMaterial;
            tr.time = time;
            // A vertex every 3 cm of movement keeps fast circular paths, such as the spinning
            // swirls and coils, smooth.
            tr.minVertexDistance = 0.03f;
            tr.alignment = LineAlignment.View;
            tr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            tr.receiveShadows = false;
            tr.widthCurve = new AnimationCurve(new Keyframe(0f, width), new Keyframe(1f, 0f));
            Gradient grad = new Gradient();
            grad.SetKeys(
                new[] { new GradientColorKey(head, 0f), new GradientColorKey(tail, 1f) },
                new[] { new GradientAlphaKey(head.a, 0f), new GradientAlphaKey(tail.a * 0.6f, 0.5f), new GradientAlphaKey(0f, 1f) });
            tr.colorGradient = grad;
            return tr;
        }

        // A looping additive flame puff. Stop it with StopEmitting when done so it can drain out.
        public static ParticleSystem Flames(Transform parent, float size, float rate, Color a, Color b, float rise)
        {
            GameObject g = new GameObject("LeeFlames");
            g.transform.SetParent(parent, false);
            ParticleSystem ps = g.AddComponent<ParticleSystem>();
            // The system is stopped and cleared before it is configured, because Unity does not
            // allow main.duration to change while the system plays. This also discards anything
            // emitted with the default settings.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            ParticleSystem.MainModule main = ps.main;
            main.loop = true;
            main.duration = 1f;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.25f, 0.45f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(0.2f, 0.8f);
            // Particle size is random between 60% and 100% of size. For example, 0.45 gives 0.27
            // to 0.45.
            main.startSize = new ParticleSystem.MinMaxCurve(size * 0.6f, size);
            main.startColor = new ParticleSystem.MinMaxGradient(a, b);
            // Particles stay where they were emitted while the parent moves on, which leaves a
            // wake behind it.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            // The gravity modifier is negated, so a positive rise makes particles float upward. A
            // rise of 0 means no vertical drift.
            main.gravityModifier = -rise;
            main.maxParticles = 200;
            main.playOnAwake = false;

            ParticleSystem.EmissionModule em = ps.emission;
            em.rateOverTime = rate;

            ParticleSystem.ShapeModule shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            shape.radius = size * 0.25f;

            ParticleSystem.SizeOverLifetimeModule sol = ps.sizeOverLifetime;
            sol.enabled = true;
            // Size multiplier is 0.6 at birth, peaks at 1 at 30% of life and shrinks to 0.2 at
            // death.
            sol.size = new ParticleSystem.MinMaxCurve(1f,
                new AnimationCurve(new Keyframe(0f, 0.6f), new Keyframe(0.3f, 1f), new Keyframe(1f, 0.2f)));

            ParticleSystem.ColorOverLifetimeModule col = ps.colorOverLifetime;
            col.enabled = true;
            Gradient fade = new Gradient();
            // Colour keys are white, so only alpha changes. Each particle fades in over the first
            // 15% of its life and out to zero at the end.
            fade.SetKeys(
                new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.15f), new GradientAlphaKey(0f, 1f) });
            col.color = fade;

            ParticleSystemRenderer psr = g.GetComponent<ParticleSystemRenderer>();
            psr.sharedMaterial = Soft();
            psr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            psr.receiveShadows = false;

            // Started only after every module is set. Because playOnAwake is off, reactivating the
            // object does not restart it.
            ps.Play();
            return ps;
        }

        // Puts flames and a trail on both hands; they are destroyed after the given duration.
        public static void FireFists(CharacterBody body, float duration)
        {
            ChildLocator cl = Locator(body);
            if (!cl)
            {
                return;
            }
            // A missing hand is skipped. Each found hand gets its own holder, so its flames and
            // trail are removed together.
            string[] hands = { "HandL", "HandR" };
            for (int i = 0; i < hands.Length; i++)
            {
                Transform hand = cl.FindChild(hands[i]);
                if (!hand)
                {
                    continue;
                }
                Transform holder = new GameObject("LeeFireFist").transform;
                holder.SetParent(hand, false);
                Flames(holder, 0.45f, 70f, new Color(1f, 0.85f, 0.4f, 0.9f), new Color(1f, 0.35f, 0.08f, 0.8f), 0.6f);
                Trail(holder, 0.12f, 0.35f, new Color(1f, 0.7f, 0.25f, 0.9f), new Color(1f, 0.2f, 0.05f, 0.6f));
                // The holder is destroyed 0.3 s after duration. For example, duration 1.5 means it
                // is destroyed after 1.8 s.
                Object.Destroy(holder.gameObject, duration + 0.3f);
            }
        }

        // A swirling burst that travels along the aim until it reaches range or the world.
        public static void AirCannon(Vector3 from, Vector3 dir, float range, float radius)
        {
            float length = range;
            // Only world geometry is tested, with a 0.5-radius sphere that ignores triggers. A
            // wall 12 units away with range 30 shortens the path to 12, which takes about 0.13 s
            // at the mover's 90 units/s.
            if (Physics.SphereCast(from, 0.5f, dir, out RaycastHit hit, range, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                length = hit.distance;
            }
            GameObject g = new GameObject("LeeAirCannon");
            g.transform.position = from;
            LeeAirCannonMover mv = g.AddComponent<LeeAirCannonMover>();
            mv.Init(dir, length, 90f);

            // Rise 0 keeps the flames level with the burst. They are sized at 1.6 times the
            // radius.
            Flames(g.transform, radius * 1.6f, 120f, new Color(1f, 0.95f, 0.8f, 0.55f), new Color(1f, 0.75f, 0.4f, 0.45f), 0f);
            for (int i = 0; i < 3; i++)
            {
                Transform sw = new GameObject("Swirl" + i).transform;
                sw.SetParent(g.transform, false);
                // Three swirls sit 120° apart around local z, 0.9·radius off the axis. Init has
                // already turned local z to face the aim, and the mover spins the root, so the
                // swirl trails draw a helix.
                sw.localPosition = Quaternion.AngleAxis(120f * i, Vector3.forward) * Vector3.up * radius * 0.9f;
                Trail(sw, 0.35f, radius * 0.35f, new Color(1f, 0.95f, 0.85f, 0.7f), new Color(0.9f, 0.85f, 0.7f, 0.2f));
            }
        }

        /// <summary>
        /// Returns null when the body, its model locator or its model transform is missing, or when
        /// the model has no ChildLocator.
        /// </summary>
        public static ChildLocator Locator(CharacterBody body)
        {
            return body && body.modelLocator && body.modelLocator.modelTransform
                ? body.modelLocator.modelTransform.GetComponent<ChildLocator>()
                : null;
        }
    }

    // Travels along the aim while spinning, then stops emitting and disposes itself.
    internal class LeeAirCannonMover : MonoBehaviour
    {
        private Vector3 dir;
        private float len;
        private float speed;
        /// <summary>
        /// Distance travelled so far; compared with len each frame.
        /// </summary>
        private float gone;
        private bool done;

        /// <summary>
        /// Must be called right after AddComponent. Without it len is 0, so the first Update ends
        /// the burst at once.
        /// </summary>
        public void Init(Vector3 d, float length, float spd)
        {
            dir = d.normalized;
            len = length;
            speed = spd;
            transform.rotation = Quaternion.LookRotation(dir);
        }

        private void Update()
        {
            if (done)
            {
                return;
            }
            // Distance per frame depends on the frame rate, and the final frame can overshoot len
            // by up to one step. At 60 fps, 90 units/s is 1.5 per frame.
            float step = speed * Time.deltaTime;
            gone += step;
            transform.position += dir * step;
            // Spins the host about its forward axis twice per second, which carries the swirl
            // children around.
            transform.Rotate(0f, 0f, 720f * Time.deltaTime, Space.Self);
            if (gone >= len)
            {
                done = true;
                // Only emission stops, so live particles finish their 0.25–0.45 s lifetime.
                // Destroying after 0.6 s outlasts them and the 0.35 s swirl trails.
                ParticleSystem[] ps = GetComponentsInChildren<ParticleSystem>();
                for (int i = 0; i < ps.Length; i++)
                {
                    ps[i].Stop(true, ParticleSystemStopBehavior.StopEmitting);
                }
                Destroy(gameObject, 0.6f);
            }
        }
    }

    // Steam rises from the body while gate seven or higher is open; its opacity follows chakra charging.
    internal class LeeGateSteam : MonoBehaviour
    {
        private CharacterBody body;
        private NinjaChakra chakra;
        private NinjaChakraAura aura;
        private ParticleSystem ps;
        private ParticleSystemRenderer rend;
        /// <summary>
        /// -1 until SetGate runs; Update does nothing while this is below 7.
        /// </summary>
        private int gate = -1;
        private MaterialPropertyBlock mpb;
        /// <summary>
        /// -1 marks opacity as not yet set, so the first change snaps straight to the target
        /// instead of ramping.
        /// </summary>
        private float opacity = -1f;
        private static readonly int ColorId = Shader.PropertyToID("_Color");

        private void Start()
        {
            // If SetGate runs before Start, body is still null, so Build anchors the steam on this
            // object's transform.
            body = GetComponent<CharacterBody>();
            chakra = GetComponent<NinjaChakra>();
            aura = GetComponent<NinjaChakraAura>();
        }

        public void SetGate(int g)
        {
            gate = g;
            // Below gate 7, emission stops but the system is kept, so later gates reuse it instead
            // of building another.
            if (g < 7)
            {
                if (ps)
                {
                    ps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                }
                return;
            }
            if (!ps)
            {
                Build();
            }
            if (!ps)
            {
                return;
            }
            ParticleSystem.MainModule main = ps.main;
            // Gate 8 and higher turns the steam red and raises emission from 28 to 45 per second.
            // Build's white start colours are always replaced here.
            main.startColor = g >= 8
                ? new ParticleSystem.MinMaxGradient(new Color(1f, 0.25f, 0.2f, 0.9f), new Color(0.75f, 0.05f, 0.05f, 0.8f))
                : new ParticleSystem.MinMaxGradient(new Color(0.75f, 0.95f, 1f, 0.8f), new Color(0.4f, 0.75f, 1f, 0.7f));
            ParticleSystem.EmissionModule em = ps.emission;
            em.rateOverTime = g >= 8 ? 45f : 28f;
            // Restarts emission after an earlier stop without restarting a system that is already
            // playing.
            if (!ps.isPlaying)
            {
                ps.Play();
            }
        }

        private void Build()
        {
            ChildLocator cl = LeeTechFx.Locator(body);
            // The steam anchors on the Chest child, falls back to HeadCenter, then to this object.
            Transform anchor = (cl ? cl.FindChild("Chest") : null) ?? (cl ? cl.FindChild("HeadCenter") : null);
            if (!anchor)
            {
                anchor = transform;
            }
            ps = LeeTechFx.Flames(anchor, 0.9f, 30f, Color.white, Color.white, 0.35f);
            ParticleSystem.MainModule main = ps.main;
            // Lifetime of 0.8–1.3 s, longer than the flame default, lets the steam rise further
            // before it fades.
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.8f, 1.3f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(0.3f, 1f);
            ParticleSystem.ShapeModule shape = ps.shape;
            shape.radius = 0.45f;
            rend = ps.GetComponent<ParticleSystemRenderer>();
        }

        private void Update()
        {
            if (!ps || gate < 7)
            {
                return;
            }
            // Fades the steam to zero once the body or its health component is gone or dead.
            bool dead = !body || !body.healthComponent || !body.healthComponent.alive;
            // The && binds before ?:. A body with authority and a NinjaChakra reads the local
            // charging flag; any other body reads the aura's remoteCharging.
            bool charging = chakra && body.hasEffectiveAuthority
                ? chakra.isCharging
                : (aura && aura.remoteCharging);
            float target = dead ? 0f : (charging ? 1f : NinjaChakraAura.PassiveOpacity);
            // Values within 0.005 of the target are left alone, which avoids rewriting the
            // property block every frame.
            if (Mathf.Abs(target - opacity) > 0.005f)
            {
                // Moves 3 units per second, so a change from 0 to 1 takes about 0.33 s. The first
                // change jumps directly to the target.
                opacity = Mathf.MoveTowards(opacity < 0f ? target : opacity, target, Time.deltaTime * 3f);
                if (mpb == null)
                {
                    mpb = new MaterialPropertyBlock();
                }
                mpb.SetColor(ColorId, new Color(1f, 1f, 1f, opacity));
                // A property block changes _Color alpha for this renderer only. The shared Soft
                // material, used by every other flame system, stays unchanged.
                rend.SetPropertyBlock(mpb);
            }
        }
    }

    // A short-range fireball: an orb of flame that flies along the aim. With authority it damages and
    // ignites the first enemy it reaches; it bursts on impact with an enemy or the world and fades out
    // at range.
    internal class LeeFireball : MonoBehaviour
    {
        /// <summary>
        /// These settings are static, so changing them affects every fireball, including those
        /// already in flight.
        /// </summary>
        public static float speed = 70f;
        public static float range = 30f;
        public static float hitRadius = 1.7f;

        private Vector3 dir;
        private float gone;
        private bool done;
        private GameObject attacker;
        private TeamIndex team;
        private float damage;
        private bool crit;
        private bool authority;

        /// <summary>
        /// When authority is false, the fireball is only visual. It still flies and bursts on
        /// walls, but it never searches for enemies or deals damage.
        /// </summary>
        public static void Fire(Vector3 from, Vector3 dir, GameObject attacker, TeamIndex team, float damage, bool crit, bool authority)
        {
            GameObject g = new GameObject("LeeFireball");
            g.transform.position = from;
            LeeFireball fb = g.AddComponent<LeeFireball>();
            fb.dir = dir.normalized;
            fb.attacker = attacker;
            fb.team = team;
            fb.damage = damage;
            fb.crit = crit;
            fb.authority = authority;
            LeeTechFx.Flames(g.transform, 1.3f, 110f, new Color(1f, 0.9f, 0.5f, 0.95f), new Color(1f, 0.35f, 0.05f, 0.85f), 0.2f);
            LeeTechFx.Trail(g.transform, 0.2f, 1f, new Color(1f, 0.75f, 0.3f, 0.95f), new Color(1f, 0.2f, 0.02f, 0.5f));
        }

        private void FixedUpdate()
        {
            if (done)
            {
                return;
            }
            // With Unity's default 0.02 s fixed step, a fireball moves 1.4 units per step and
            // reaches its 30-unit range in about 22 steps.
            float step = speed * Time.fixedDeltaTime;
            Vector3 p = transform.position;

            // The wall test runs before the fireball moves, but it is acted on only after the
            // enemy search. An enemy within the same step wins over a wall.
            bool walled = Physics.SphereCast(p, 0.3f, dir, out RaycastHit wallHit, step, LayerIndex.world.mask, QueryTriggerInteraction.Ignore);

            if (authority)
            {
                // The sphere sits halfway along this step and is widened by half the step, so it
                // covers the whole segment. With step 1.4, the centre is 0.7 ahead and the radius
                // is 2.4.
                SphereSearch search = new SphereSearch
                {
                    origin = p + dir * step * 0.5f,
                    radius = hitRadius + step * 0.5f,
                    mask = LayerIndex.entityPrecise.mask,
                    queryTriggerInteraction = QueryTriggerInteraction.UseGlobal
                };
                // Keeps only hurtboxes on the shooter's enemy teams, one per entity.
                search.RefreshCandidates()
                    .FilterCandidatesByHurtBoxTeam(TeamMask.GetEnemyTeams(team))
                    .FilterCandidatesByDistinctHurtBoxEntities();
                foreach (HurtBox hb in search.GetHurtBoxes())
                {
                    if (hb && hb.healthComponent && hb.healthComponent.alive)
                    {
                        // Only the first live hurtbox returned is used. A 0.6-radius blast at its
                        // position can still catch anything else that close. Damage has no
                        // falloff, and the push is four times the target's mass along the flight
                        // direction.
                        BlastAttack ba = new BlastAttack
                        {
                            attacker = attacker,
                            inflictor = attacker,
                            teamIndex = team,
                            position = hb.transform.position,
                            radius = 0.6f,
                            baseDamage = damage,
                            baseForce = 0f,
                            bonusForce = dir * 4f * LeeSkillUtil.Mass(hb.healthComponent),
                            crit = crit,
                            procCoefficient = 0.7f,
                            falloffModel = BlastAttack.FalloffModel.None,
                            damageType = DamageTypeCombo.GenericSpecial | DamageType.IgniteOnHit,
                            attackerFiltering = AttackerFiltering.NeverHitSelf
                        };
                        ba.Fire();
                        Stop(hb.transform.position);
                        return;
                    }
                }
            }

            if (walled)
            {
                Stop(wallHit.point);
                return;
            }

            // The fireball advances only when nothing was hit in this step.
            transform.position = p + dir * step;
            gone += step;
            if (gone >= range)
            {
                // Reaching range fades the fireball out without an impact burst.
                Stop(transform.position, false);
            }
        }

        /// <summary>
        /// Setting done makes FixedUpdate idle. The 0.5 s delay lets the flame particles, which
        /// live up to 0.45 s, and the 0.2 s trail finish.
        /// </summary>
        private void Stop(Vector3 at, bool burst = true)
        {
            done = true;
            transform.position = at;
            if (burst)
            {
                LeeFx.Impact(at, 2f);
            }
            ParticleSystem[] ps = GetComponentsInChildren<ParticleSystem>();
            for (int i = 0; i < ps.Length; i++)
            {
                ps[i].Stop(true, ParticleSystemStopBehavior.StopEmitting);
            }
            Destroy(gameObject, 0.5f);
        }
    }

    // A flame aura for the final gate: a blaze on the chest, hot trails on the hands and feet, and four
    // coils orbiting the body that widen and speed up once launchAt is reached. Removed after its life.
    internal class LeeNightGuyFx : MonoBehaviour
    {
        private static readonly Color Hot = new Color(1f, 0.22f, 0.12f, 0.95f);
        private static readonly Color Blood = new Color(0.6f, 0.02f, 0.02f, 0.6f);
        private readonly Transform[] coils = new Transform[4];
        private CharacterBody body;
        private float life;
        private float launchAt;
        private float age;

        /// <summary>
        /// The host is not parented to the body. Place moves it to the body's core every frame
        /// instead. life and launchAt are measured in seconds of age.
        /// </summary>
        public static void Spawn(CharacterBody body, float life, float launchAt)
        {
            if (!body)
            {
                return;
            }
            GameObject host = new GameObject("LeeNightGuyFx");
            LeeNightGuyFx fx = host.AddComponent<LeeNightGuyFx>();
            fx.body = body;
            fx.life = life;
            fx.launchAt = launchAt;
            fx.Build();
        }

        private void Build()
        {
            transform.position = body.corePosition;
            ChildLocator cl = LeeTechFx.Locator(body);

            // A blaze on the chest, or on the body when the model has no chest.
            Transform chest = cl ? cl.FindChild("Chest") : null;
            Transform blaze = new GameObject("Blaze").transform;
            blaze.SetParent(chest ? chest : body.transform, false);
            LeeTechFx.Flames(blaze, 1.5f, 160f, new Color(1f, 0.35f, 0.2f, 0.9f), new Color(0.75f, 0.03f, 0.03f, 0.8f), 0.9f);
            LeeTechFx.Flames(blaze, 0.8f, 90f, new Color(1f, 0.85f, 0.7f, 0.9f), new Color(1f, 0.3f, 0.15f, 0.9f), 0.4f);
            // The blaze is parented to the body rather than the host, so it needs its own timer.
            Destroy(blaze.gameObject, life + 0.4f);

            // hot trails parented to the limbs so they follow the model
            if (cl)
            {
                string[] limbs = { "FootL", "FootR", "HandL", "HandR" };
                for (int i = 0; i < limbs.Length; i++)
                {
                    Transform limb = cl.FindChild(limbs[i]);
                    if (limb)
                    {
                        TrailRenderer tr = LeeTechFx.Trail(limb, 0.3f, 0.45f, Hot, Blood);
                        // The limb trails also live on the body and are removed on their own
                        // timers.
                        Destroy(tr.gameObject, life + 0.4f);
                    }
                }
            }

            // Coils orbiting the body
            for (int i = 0; i < coils.Length; i++)
            {
                coils[i] = new GameObject("Coil" + i).transform;
                coils[i].SetParent(transform, false);
                // Coil trail widths step down as 0.7, 0.6, 0.5 and 0.4.
                LeeTechFx.Trail(coils[i], 0.55f, 0.7f - 0.1f * i, Hot, Blood);
            }
            // Coils are placed on their orbits before their trails are cleared.
            Place();
            // No streak from the spawn point on the first frame
            foreach (Transform c in coils)
            {
                c.GetComponentInChildren<TrailRenderer>().Clear();
            }
        }

        // Before launchAt the coils circle the body horizontally while climbing; afterwards they spin
        // faster and wider in the vertical plane across the body's facing.
        private void Place()
        {
            if (!body)
            {
                return;
            }
            transform.position = body.corePosition;
            Vector3 fwd = body.characterDirection ? body.characterDirection.forward : body.transform.forward;
            // Cross(up, forward) is the body's horizontal right, which is one axis of the launched
            // orbit plane.
            Vector3 side = Vector3.Cross(Vector3.up, fwd).normalized;
            bool launched = age >= launchAt;
            for (int c = 0; c < coils.Length; c++)
            {
                // Angular speed is 9 rad/s before launch and 14 rad/s after. The four coils are
                // spaced 90° apart.
                float a = age * (launched ? 14f : 9f) + c * Mathf.PI * 0.5f;
                // Radii are 0.8, 0.95, 1.1 and 1.25 before launch, and 0.9, 1.15, 1.4 and 1.65
                // after.
                float ring = launched ? 0.9f + 0.25f * c : 0.8f + 0.15f * c;
                Vector3 rel = launched
                    ? (side * Mathf.Cos(a) + Vector3.up * Mathf.Sin(a)) * ring
                    : new Vector3(Mathf.Cos(a) * ring, Mathf.Repeat(age * 2.5f + c * 0.25f, 1f) * 2.2f - 1f, Mathf.Sin(a) * ring);
                coils[c].position = body.corePosition + rel;
            }
        }

        private void Update()
        {
            // Once age passes life, the coils stop moving. The host is destroyed after 0.6 s more,
            // which gives the 0.55 s coil trails time to fade.
            age += Time.deltaTime;
            if (age <= life)
            {
                Place();
            }
            else if (age > life + 0.6f)
            {
                Destroy(gameObject);
            }
        }
    }

    // Guard state for the body. While invulnerable all damage is rejected; while front-guarding, projectile
    // damage from the front is rejected. The damage hook is installed only once.
    internal class LeeGuard : MonoBehaviour
    {
        public bool invulnerable;
        public bool frontGuard;
        /// <summary>
        /// Stays true for the whole process, so a second InstallHooks call does not add a second
        /// handler.
        /// </summary>
        private static bool installed;

        public static LeeGuard Of(GameObject o)
        {
            // Returns the object's existing guard, or adds one if there is none.
            return o.GetComponent<LeeGuard>() ?? o.AddComponent<LeeGuard>();
        }

        internal static void InstallHooks()
        {
            if (installed)
            {
                return;
            }
            installed = true;
            // The handler runs for every HealthComponent. Bodies without a LeeGuard pass through
            // unchanged. Blocked hits still reach orig, marked as rejected, and the game's own
            // TakeDamage handles that.
            On.RoR2.HealthComponent.TakeDamage += (orig, self, info) =>
            {
                LeeGuard g = self ? self.GetComponent<LeeGuard>() : null;
                if (g && info != null && (g.invulnerable || (g.frontGuard && g.FromFront(info))))
                {
                    info.rejected = true;
                    // The impact flash shows only for projectile blocks made by the front guard,
                    // not for hits absorbed by invulnerability.
                    if (!g.invulnerable && info.inflictor && info.inflictor.GetComponent<ProjectileController>())
                    {
                        LeeFx.Impact(info.position, 1.2f);
                    }
                }
                orig(self, info);
            };
        }

        private bool FromFront(DamageInfo info)
        {
            // Only damage whose inflictor is a projectile can count as coming from the front.
            if (!info.inflictor || !info.inflictor.GetComponent<ProjectileController>())
            {
                return false;
            }
            CharacterBody body = GetComponent<CharacterBody>();
            Vector3 fwd = body && body.characterDirection ? body.characterDirection.forward : transform.forward;
            Vector3 d = info.inflictor.transform.position - (body ? body.corePosition : transform.position);
            d.y = 0f;
            // The test is horizontal and uses the projectile's current position. A projectile
            // within 1 cm horizontally counts as front. Otherwise anything within 90° of facing
            // counts: with facing (0,0,1), an offset of (1,0,1) gives a dot of 0.71 and is
            // blocked.
            return d.sqrMagnitude < 1e-4f || Vector3.Dot(d.normalized, fwd) > 0f;
        }

        // Destroys enemy projectiles in a sphere in front of the body.
        public void Sweep(float radius)
        {
            CharacterBody body = GetComponent<CharacterBody>();
            if (!body)
            {
                return;
            }
            // A front block should never punish a straggling missile behind the user.
            Vector3 fwd = body.characterDirection ? body.characterDirection.forward : transform.forward;
            // The sphere is centred half a radius ahead, so it reaches 1.5 radii in front and 0.5
            // behind. The dot test below excludes that rear part. Collide includes trigger
            // colliders.
            Collider[] hits = Physics.OverlapSphere(body.corePosition + fwd * radius * 0.5f, radius, LayerIndex.projectile.mask, QueryTriggerInteraction.Collide);
            for (int i = 0; i < hits.Length; i++)
            {
                // GetComponentInParent finds the controller even when the hit collider is on a
                // child of the projectile.
                ProjectileController pc = hits[i] ? hits[i].GetComponentInParent<ProjectileController>() : null;
                // A projectile with no team filter is treated as an enemy.
                if (pc && (!pc.teamFilter || pc.teamFilter.teamIndex != body.teamComponent.teamIndex))
                {
                    Vector3 d = pc.transform.position - body.corePosition;
                    d.y = 0f;
                    if (d.sqrMagnitude > 1e-4f && Vector3.Dot(d.normalized, fwd) <= 0f)
                    {
                        continue;
                    }
                    LeeFx.Impact(pc.transform.position, 1.2f);
                    Destroy(pc.gameObject);
                }
            }
        }
    }
}
