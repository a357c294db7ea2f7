/*
 * Runs projectile spells through press, hold and release. OnPress resets the three-point path and
 * stores its first targets. OnHold marks the spell ready and updates state for each behaviour,
 * such as the arching preview or the scatter spread. OnRelease picks a firing routine from
 * m_projectileBehaviour; each routine fills m_spellArcPoints, drains energy, and then either
 * broadcasts CreateProjectile through a buffered Photon RPC when connected to a game or calls it
 * locally. CreateProjectile starts FireProjectile, which waits until the shared room time reaches
 * the fire time, then spawns the prefab and hands the path to ProjectileMover. Release starts a
 * cooldown that DisableCooldown clears after m_fireRate seconds.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.Player;
using Assets.Scripts.Utils;
using System.Collections;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.Scripts.Spells
{
    //All projectile based spells inherit from this class
    public class SpellBase_Projectile : SpellBase
    {
        /// <summary>
        /// Selects which branch of OnPress, OnHold, OnRelease and IncreaseStat runs for this spell.
        /// </summary>
        [Header("Projectile Behaviour")]
        public ProjectileBehaviour m_projectileBehaviour;
        public DamageType m_dmgType;
        [SerializeField]
        protected bool m_showTrajectory;
        /// <summary>
        /// When true, IncreaseStat fires a shot every m_fireRate seconds while the button is held.
        /// </summary>
        [SerializeField]
        private bool m_continuousFire;

        public int m_spellDmg = 40;
        /// <summary>
        /// Number of projectiles in a threaded volley or a scatter shot; FireThreadedProjectile
        /// also uses it to work out the energy cost of each projectile.
        /// </summary>
        [SerializeField]
        private int m_projectileCount = 1;
        /// <summary>
        /// When positive, DrainEnergy charges this instead of GetCastCost for the first projectile
        /// after each press.
        /// </summary>
        [SerializeField]
        protected int m_castCostFirst;
        public GameObject m_projectilePrefab;

        /// <summary>
        /// Delay before DisableCooldown runs after a release, and the interval between
        /// continuous-fire shots.
        /// </summary>
        [SerializeField]
        protected float m_fireRate = 0.2f;

        public float m_moveSpeed = 1f;
        /// <summary>
        /// Passed to Wand.GetCurrentHitPoint; Start replaces a value of zero or below with 0.025.
        /// </summary>
        public float m_collisionRadius = 0.025f;

        /// <summary>
        /// Passed to Wand.GetTipPosition to place SpawnPosition along the wand.
        /// </summary>
        [Header("Offset")]
        [SerializeField, Range(0, 1)]
        protected float m_originOffset;
        /// <summary>
        /// m_maxOffset and m_minOffset bound the random spread used by arrow, scatter and threaded
        /// shots, and the two ends of the scatter narrowing.
        /// </summary>
        [SerializeField]
        protected float m_maxOffset = 2;
        [SerializeField]
        protected float m_minOffset = 0.75f;

        /// <summary>
        /// Passed to Wand.CalculateProjectileCurve.
        /// </summary>
        [Header("Bounce")]
        public bool m_bounceActive;
        public bool m_destroyOnPlayerHit;
        public int m_maxBounces;

        /// <summary>
        /// Path sent with each projectile: index 0 is the start, index 1 the point the spawn faces
        /// and the middle control point, index 2 the end for straight, arrow, threaded and scatter
        /// shots; the whole array goes into the RPC.
        /// </summary>
        protected Vector3[] m_spellArcPoints = new Vector3[] { Vector3.zero, Vector3.zero, Vector3.zero };
        /// <summary>
        /// Added to the current room time by FireTime, so each client's FireProjectile waits this
        /// long past the send before spawning.
        /// </summary>
        protected float m_fireHoldTime = 0.15f;
        protected bool m_tapHold;
        protected float m_currentHoldTime;
        /// <summary>
        /// Set to m_maxOffset on press and moved toward m_minOffset while held, so a longer hold
        /// gives a tighter scatter.
        /// </summary>
        protected float m_scatterOffset = 2f;

        /// <summary>
        /// Set through SetOverrideArcPoints; an arching release uses it only when it holds exactly
        /// three points, and then clears it.
        /// </summary>
        private Vector3[] m_overrideArcPoints;
        /// <summary>
        /// Sums frame time between continuous-fire shots.
        /// </summary>
        private float m_nextFire;
        /// <summary>
        /// True from OnPress until the next DrainEnergy, which uses it to decide whether to charge
        /// m_castCostFirst.
        /// </summary>
        private bool m_firstProjectile;

        public override bool TapHold
        {
            // Set by OnHold to the inverse of m_readyToFire before the behaviour switch runs, so
            // it is true on a hold frame that starts while the spell is not yet ready.
            get { return m_tapHold; }
        }

        public float FireTime
        {
            // Example: at room time 12.00 this gives 12.15, which is the moment every client
            // spawns the projectile.
            get { return PunSingleton<TimeManager>.Instance.CurrentRoomTime + m_fireHoldTime; }
        }

        public override string SpellDamage
        {
            // For Spell_Demi the damage is shown as a fixed percentage text rather than
            // m_spellDmg.
            get { return Type == Spell.Spell_Demi ? "50%" : m_spellDmg.ToString(); }
        }

        protected Vector3 SpawnPosition
        {
            get { return Wand.GetTipPosition(m_originOffset); }
        }

        //Init spell prefab if it isn't manually set
        void Awake()
        {
            // Runs in Awake so the prefab is loaded before any shot.
            InstantiatePrefab();
        }

        /// <summary>
        /// Loads the prefab from Path when none is assigned and returns quietly if that fails. It
        /// then spawns a short-lived copy 50 units below the origin with all its direct children
        /// switched on, and destroys it after 0.1 s; the loaded prefab stays in m_projectilePrefab
        /// for FireProjectile.
        /// </summary>
        protected virtual void InstantiatePrefab()
        {
            if (m_projectilePrefab == null)
            {
                m_projectilePrefab = GameObjectLoader.GetGameObject(Path);

                if (m_projectilePrefab == null)
                {
                    return;
                }
            }

            Transform spellPrefab = Instantiate(m_projectilePrefab, Vector3.up * -50, Quaternion.identity).transform;

            for (int i = 0; i < spellPrefab.childCount; i++)
            {
                spellPrefab.GetChild(i).gameObject.SetActive(true);
            }
            Destroy(spellPrefab.gameObject, 0.1f);
        }

        protected override void Start()
        {
            base.Start();
            SetHoldEffectActive(false);

            // Ensures the hit-point query always gets a positive radius.
            if (m_collisionRadius <= 0) m_collisionRadius = 0.025f;
        }

        protected override void OnPress()
        {            
            // Makes the first DrainEnergy of this cast charge m_castCostFirst when that is set.
            m_firstProjectile = true;
            // Replaces the array with three zero vectors; an arching release treats a zero start
            // or middle as not yet filled.
            ResetArcPoints();

            switch (m_projectileBehaviour)
            {
                case ProjectileBehaviour.Arching:
                    // For arching spells, the end point is the hit point at the moment of the
                    // press.
                    m_spellArcPoints[2] = Wand.GetCurrentHitPoint(m_collisionRadius);

                    PlaySfx();
                    break;
                case ProjectileBehaviour.Straight:
                case ProjectileBehaviour.Homing:
                case ProjectileBehaviour.Instant:
                case ProjectileBehaviour.Arrow:
                case ProjectileBehaviour.Tile:
                    PlaySfx();
                    break;
                case ProjectileBehaviour.Threaded:
                    PlaySfx();
                    break;
                case ProjectileBehaviour.Scatter:
                    // Scatter starts each cast at its widest spread.
                    m_currentHoldTime = 0;
                    m_scatterOffset = m_maxOffset;
                    break;
            }
        }

        protected override void OnHold()
        {
            m_tapHold = !m_readyToFire;
            SetHoldEffectActive(true);

            switch (m_projectileBehaviour)
            {
                // Each hold frame recomputes the start and aim point so the wand can redraw the
                // arc preview.
                case ProjectileBehaviour.Arching:
                    m_readyToFire = true;
                    m_spellArcPoints[0] = SpawnPosition;
                    m_spellArcPoints[1] = Wand.GetCurrentHitPoint(m_collisionRadius);

                    Wand.CalculateProjectileCurve(m_spellArcPoints, m_bounceActive);
                    break;            
                case ProjectileBehaviour.Straight:
                case ProjectileBehaviour.Threaded:
                case ProjectileBehaviour.Arrow:
                case ProjectileBehaviour.Tile:
                    m_readyToFire = true;
                    break;
                case ProjectileBehaviour.Scatter:
                    m_readyToFire = true;
                    // Example: m_castTime 1, held 0.5 s, max 2, min 0.75 gives Lerp(2, 0.75, 0.5)
                    // = 1.375; Mathf.Lerp clamps, so after m_castTime the spread stays at 0.75.
                    m_currentHoldTime += Time.deltaTime;

                    float amount = m_currentHoldTime / m_castTime;
                    m_scatterOffset = Mathf.Lerp(m_maxOffset, m_minOffset, amount);
                    break;
                case ProjectileBehaviour.Homing:
                case ProjectileBehaviour.Instant:
                    break;
            }
            // Runs on every hold frame whatever the behaviour; it only acts when m_continuousFire
            // is set.
            IncreaseStat();
        }

        protected override void OnRelease(bool forceRelease = false)
        {
            // Blocks CanCast until DisableCooldown runs through Invoke m_fireRate seconds later.
            m_cooldownActive = true;
            m_casting = false;
            Invoke("DisableCooldown", m_fireRate);

            Wielder.SetAnimationState(AnimationType.CastSmall);

            switch (m_projectileBehaviour)
            {
                // Hides the preview dots, then fires along the stored arc or, if hold never filled
                // it, along the current aim.
                case ProjectileBehaviour.Arching:
                    Wand.HideDots();

                    //If the overrideArcPoints is set
                    if (m_overrideArcPoints != null && m_overrideArcPoints.Length == 3)
                    {
                        //We include that overridden array
                        m_spellArcPoints = m_overrideArcPoints;
                    }
                    //If the array is empty, initialize it with criy
                    else if (m_spellArcPoints[0] == Vector3.zero || m_spellArcPoints[1] == Vector3.zero)
                    {
                        // Fallback for a release that happens without any hold frame having set
                        // the start and middle.
                        m_spellArcPoints[0] = SpawnPosition;
                        m_spellArcPoints[1] = Wand.GetCurrentHitPoint(m_collisionRadius);
                    }

                    DrainEnergy();

                    // AllBufferedViaServer sends the call through the server to every client, the
                    // sender included, and keeps it buffered.
                    if (NetworkUtils.ConnectedToGame)
                        photonView.RPC("CreateProjectile", PhotonTargets.AllBufferedViaServer, m_spellArcPoints, m_moveSpeed, m_spellDmg, FireTime, -1);
                    else
                        CreateProjectile(m_spellArcPoints, m_moveSpeed, m_spellDmg, FireTime, -1);
                    
                    // The override applies to one shot only.
                    SetOverrideArcPoints(null);
                    break;
                case ProjectileBehaviour.Straight:
                case ProjectileBehaviour.Instant:                
                case ProjectileBehaviour.Tile:
                    FireStraight(-1, forceRelease);
                    break;
                case ProjectileBehaviour.Arrow:
                    // Arrow path: the end is moved at random around the hit point, and the middle
                    // is raised by a tenth of the start-to-end distance.
                    m_spellArcPoints[0] = SpawnPosition;
                    m_spellArcPoints[2] = GetOffsettedEndPoint(Wand.GetCurrentHitPoint(m_collisionRadius));
                    m_spellArcPoints[1] = GetOffsettedMidPointUp(m_spellArcPoints[0], m_spellArcPoints[2], 1);

                    FireStraight(-1, forceRelease, true, m_spellArcPoints);
                    break;
                case ProjectileBehaviour.Threaded:
                    FireThreaded(-1, forceRelease);
                    break;
                case ProjectileBehaviour.Homing:
                    Wielder opponent;
                    // Homing shots aim at the opponent's view ID; without an opponent they pick a
                    // random training dummy, and use -1 when there is none.
                    if (PlayerManager.Instance.CanGetOpponent(out opponent, Wand.Wielder, false))
                    {
                        FireStraight(opponent.photonView.viewID, forceRelease, true);
                    }
                    else
                    {
                        TrainingDummy[] dummies = FindObjectsOfType<TrainingDummy>();
                        dummies.OrderByDescending(x => x.Prio);
                        PhotonView dummyTarget = null;
                        if (dummies.Length > 0)
                        {
                            // Integer Random.Range excludes the upper bound, so any index from 0
                            // to Length - 1 can be chosen.
                            dummyTarget = dummies[Random.Range(0,dummies.Length)].GetComponent<PhotonView>();
                        }
                        FireStraight(dummyTarget != null ? dummyTarget.viewID : -1, forceRelease, true);
                    }
                    break;
                case ProjectileBehaviour.Scatter:
                    FireScatteredShot();
                    break;
            }

            SetHoldEffectActive(false);
        }

        /// <summary>
        /// Stops casting, clears the wand's preview dots and arc positions, and stops any pending
        /// PrepareFire coroutine.
        /// </summary>
        public override void AbortSpellCasting(bool discret, bool backButtonForce = false)
        {
            m_casting = false;

            Wand.HideDots();
            Wand.m_archPositions.Clear();
            if (m_prepFireCoroutine != null) StopCoroutine(m_prepFireCoroutine);
            SetHoldEffectActive(false);
        }

        public override void OnSpellChange()
        {
        }

        public override bool CanCast()
        {
            // A new cast needs both no cast in progress and no active release cooldown.
            return !m_casting && !m_cooldownActive;
        }

        protected void DisableCooldown()
        {
            m_cooldownActive = false;                     
        }

        public override bool DrainEnergy(int cost=-1)
        {
            if (cost <= 0)
            {
                // Example: with m_castCostFirst 5, the first drain after a press costs 5 and later
                // drains cost GetCastCost(); with m_castCostFirst 0, every drain costs
                // GetCastCost(). A positive cost argument bypasses both.
                cost = m_castCostFirst > 0 ? m_firstProjectile ? m_castCostFirst : GetCastCost() : GetCastCost();
            }
            base.DrainEnergy(cost);
            // Clearing the flag here means that only one drain per press is charged at the
            // first-shot price.
            if (m_firstProjectile)
            {
                m_firstProjectile = false;
            }
            return true;
        }

        protected virtual void FireStraight(int opponentWielderID, bool forceRelease, bool drainEnergy = true)
        {
            // Straight path: from the wand tip to the hit point, with the middle point exactly
            // halfway.
            Vector3 endPoint = Wand.GetCurrentHitPoint(m_collisionRadius);
            FireStraight(opponentWielderID,forceRelease,drainEnergy, SpawnPosition, MathUtils.GetMidPoint(SpawnPosition, endPoint), endPoint);
        }

        protected virtual void FireStraight(int opponentWielderID, bool forceRelease, bool drainEnergy, params Vector3[] points)
        {            
            // Copies the points by index into the existing array; the arrow callers pass
            // m_spellArcPoints itself, so they copy it onto itself.
            for (int i = 0; i < points.Length; i++)
            {
                m_spellArcPoints[i] = points[i];
            }

            if (drainEnergy) DrainEnergy();

            if (NetworkUtils.ConnectedToGame)
                photonView.RPC("CreateProjectile", PhotonTargets.AllBufferedViaServer, m_spellArcPoints, m_moveSpeed, m_spellDmg, FireTime, opponentWielderID);
            else
                CreateProjectile(m_spellArcPoints, m_moveSpeed, m_spellDmg, FireTime, opponentWielderID);
        }

        [PunRPC]
        protected void CreateProjectile(Vector3[] archPositions, float moveSpeed, int dmg, float fireTime, int opponentId)
        {
            // Skips spawning when the Photon view has already been removed locally.
            if (NetworkUtils.ConnectedToGame && photonView.removedFromLocalViewList) return;

            StartCoroutine(FireProjectile(archPositions, moveSpeed, dmg, fireTime, opponentId));
        }

        protected virtual IEnumerator FireProjectile(Vector3[] archPositions, float moveSpeed, int dmg, float fireTime, int opponentId)
        {
            //Keep all spells at a similar time so that they're all correct
            if (NetworkUtils.ConnectedToGame)
            {
                // Holds the spawn until the shared room time reaches fireTime, so clients spawn in
                // step; offline there is no wait.
                while (PunSingleton<TimeManager>.Instance.CurrentRoomTime < fireTime)
                {
                    yield return null;
                }
            }

            // Loads the prefab on demand if Awake could not.
            if (m_projectilePrefab == null)
            {
                m_projectilePrefab = GameObjectLoader.GetGameObject(Path);
            }

            // The projectile starts at the first point, facing the second.
            GameObject go = Instantiate(m_projectilePrefab, archPositions[0], Quaternion.LookRotation((archPositions[1] - archPositions[0]).normalized));
            // Damage is scaled by the wand's DmgMp, or by 1 with no wand. The last argument is how
            // far the room time has passed fireTime, which is handed to the mover.
            go.GetComponent<ProjectileMover>().Initialize(this, archPositions, moveSpeed, dmg * (Wand != null? Wand.DmgMp : 1), opponentId, PunSingleton<TimeManager>.Instance.CurrentRoomTime - fireTime);
        }

        protected void FireThreaded(int opponentWielderID, bool forceFire)
        {
            Vector3 endPoint = Wand.GetCurrentHitPoint(m_collisionRadius);
            FireThreaded(opponentWielderID, forceFire, SpawnPosition, MathUtils.GetMidPoint(SpawnPosition, endPoint), endPoint);
        }

        protected void FireThreaded(int opponentWielderID, bool forceFire, params Vector3[] points)
        {
            // Takes the points array itself as the new path, without copying it.
            m_spellArcPoints = points;
            //If force release (ie: time run out, double cast)
            if (forceFire)
            {
                // A forced release fires the whole volley in a coroutine, the first projectile
                // straight and the rest offset.
                StartCoroutine(FireThreadedProjectile(0.15f, true));
            }
            else
            {
                if (Type == Spell.Spell_MagicMissile)
                {
                    PunSingleton<SoundManager>.Instance.PlaySoundAtPoint("magic_missile_single_shot", 0.7f, m_spellArcPoints[0]);
                }

                // A normal release fires one projectile at full cast cost and passes 3 as the
                // target ID.
                DrainEnergy();

                Wand.CalculateProjectileCurve(m_spellArcPoints, m_bounceActive, false, Vector3.zero);

                if (NetworkUtils.ConnectedToGame)
                    photonView.RPC("CreateProjectile", PhotonTargets.AllBufferedViaServer, m_spellArcPoints, m_moveSpeed, m_spellDmg, FireTime, 3);
                else
                    CreateProjectile(m_spellArcPoints, m_moveSpeed, m_spellDmg, FireTime, 3);
            }
        }

        protected virtual IEnumerator FireThreadedProjectile(float waitTime, bool first)
        {
            WaitForSeconds wait = new WaitForSeconds(0.01f);

            if (Type == Spell.Spell_MagicMissile)
            {
                PunSingleton<SoundManager>.Instance.PlaySoundAtPoint("magic_missile_charge_shot", 0.7f, m_spellArcPoints[0]);
            }

            // Example: cost 10 and 4 projectiles gives RoundToInt(10 × 0.75) = 8 per projectile;
            // with 1 projectile the share is 0.
            int modifiedCost = Mathf.RoundToInt(GetCastCost() * (1 - (1f / m_projectileCount)));

            for (int i = 0; i < m_projectileCount; i++)
            {
                // The volley stops early and the spell releases as soon as the wand cannot pay the
                // next share.
                if (Wand.OutOfEnergy(modifiedCost, m_costType))
                {
                    SpellRelease(false);
                    yield break;
                }

                DrainEnergy(modifiedCost);

                // The first projectile uses the true midpoint; later ones use an offset control
                // point from GetOffsettedMidpoint.
                m_spellArcPoints[1] = first ? MathUtils.GetMidPoint(m_spellArcPoints[0], m_spellArcPoints[2]) : GetOffsettedMidpoint(i, m_spellArcPoints[0], m_spellArcPoints[2]);
                Wand.CalculateProjectileCurve(m_spellArcPoints, m_bounceActive, false, Vector3.zero);

                // Each projectile passes its loop index as the target ID.
                if (NetworkUtils.ConnectedToGame)
                    photonView.RPC("CreateProjectile", PhotonTargets.AllBufferedViaServer, m_spellArcPoints, m_moveSpeed, m_spellDmg, FireTime, i);
                else
                    CreateProjectile(m_spellArcPoints, m_moveSpeed, m_spellDmg, FireTime, i);

                first = false;

                // Projectiles in the volley are spaced 0.01 s apart.
                yield return wait;
            }
        }

        private void FireScatteredShot()
        {
            //The player is null if he quit the game before firing, by pressing Back or other Fail key
            if (m_player == null) return;
            
            PlaySfx();
            DrainEnergy();

            m_spellArcPoints[0] = SpawnPosition;

            // The aim distance scales the spread, so far targets get a wider absolute scatter.
            float dist = m_player.Aim.AimDistance;
            Vector3 mid = Wand.GetCurrentHitPoint(m_collisionRadius);
            Transform refTransform = m_player.Aim.AimPivotTransform;

            for (int i = 0; i < m_projectileCount; i++)
            {                
                // The first projectile always goes to the exact hit point.
                if (i == 0)
                {
                   m_spellArcPoints[2] = mid;
                }
                else
                {
                    // Even indices draw their sideways factor from -m_scatterOffset to
                    // m_minOffset, odd ones from m_minOffset to m_scatterOffset. Example: scatter
                    // 2, aim distance 20 gives up to 2 × 20 × 0.035 = 1.4 units of spread on each
                    // axis.
                    m_spellArcPoints[2] = mid + (refTransform.right * (i % 2 == 0 ? Random.Range(-m_scatterOffset, m_minOffset):Random.Range(m_minOffset, m_scatterOffset)) * dist * 0.035f) + (refTransform.up * Random.Range(-m_scatterOffset, m_scatterOffset) * dist * 0.035f);
                }
                m_spellArcPoints[1] = MathUtils.GetMidPoint(m_spellArcPoints[0], m_spellArcPoints[2]);

                if (NetworkUtils.ConnectedToGame)
                    photonView.RPC("CreateProjectile", PhotonTargets.AllBufferedViaServer, m_spellArcPoints, m_moveSpeed * Random.Range(0.55f, 1.25f), m_spellDmg, FireTime, -1);
                else
                    CreateProjectile(m_spellArcPoints, m_moveSpeed * Random.Range(0.55f, 1.25f), m_spellDmg, FireTime, -1);
            }
        }

        protected virtual void IncreaseStat()
        {
            if (!m_continuousFire)
            {
                return;
            }

            // Frame time builds up until it reaches m_fireRate; the frame that fires resets it to
            // 0 without adding its own frame time.
            if (m_nextFire < m_fireRate)
            {
                m_nextFire += Time.deltaTime;
                return;
            }

            m_nextFire = 0;

            // Running out of energy during continuous fire ends the cast.
            if (Wand.OutOfEnergy(GetCastCost(), m_costType))
            {
                AbortSpellCasting();
                return;
            }

            // Continuous shots are forced straight shots, except arrows, which rebuild their
            // offset path each time.
            if (m_projectileBehaviour != ProjectileBehaviour.Arrow)
            {
                FireStraight(-1, true);
            }
            else
            {
                m_spellArcPoints[0] = SpawnPosition;
                m_spellArcPoints[2] = GetOffsettedEndPoint(Wand.GetCurrentHitPoint(m_collisionRadius));
                m_spellArcPoints[1] = GetOffsettedMidPointUp(m_spellArcPoints[0], m_spellArcPoints[2], 1);

                FireStraight(-1, true, true, m_spellArcPoints);
            }
        }

        public void SetOverrideArcPoints(params Vector3[] points)
        {
            // Passing null clears the override.
            m_overrideArcPoints = points;
        }

        protected void ResetArcPoints()
        {
            m_spellArcPoints = new Vector3[] { Vector3.zero, Vector3.zero, Vector3.zero };
        }

        protected Vector3 GetOffsettedEndPoint(Vector3 cleanEndPoint)
        {
            // Each axis offset is drawn from -m_minOffset to m_maxOffset and scaled by 0.75; with
            // 0.75 and 2 that is -0.5625 to 1.5 units.
            return cleanEndPoint + (m_player.Aim.AimPivotTransform.right * Random.Range(-m_minOffset, m_maxOffset) * 0.75f) + (m_player.Aim.AimPivotTransform.up * Random.Range(-m_minOffset, m_maxOffset) * 0.75f);
        }

        protected Vector3 GetOffsettedMidPointUp(Vector3 startPoint, Vector3 endPoint, float offset)
        {
            // Example: a start-to-end distance of 10 with an offset of 1 lifts the midpoint by 1
            // unit.
            return MathUtils.GetMidPoint(startPoint, endPoint) + (Vector3.up * offset * (Vector3.Distance(startPoint, endPoint) * 0.1f));
        }

        /// <summary>
        /// Starts from the end point, not the midpoint, and adds a sideways offset.
        /// </summary>
        protected Vector3 GetOffsettedMidpoint(int index, Vector3 startPoint, Vector3 endPoint)
        {            
            Vector3 pos = endPoint;

            if (m_projectileBehaviour == ProjectileBehaviour.Threaded)
            {
                // The sideways axis is the wand's right vector, or the cross of the aim ray with
                // world up when there is no wand.
                Vector3 rotSideWayOrthago = (m_player.PlayerWand) ? m_player.PlayerWand.transform.right : Vector3.Cross(m_player.Aim.RotationRay.direction, Vector3.up);
                // Even indices use m_maxOffset and odd ones m_minOffset, scaled by a tenth of the
                // distance; for example 20 units with max 2 gives a 4-unit shift.
                pos += rotSideWayOrthago * (index % 2 == 0 ? m_maxOffset : m_minOffset) * (Vector3.Distance(startPoint, endPoint) * 0.1f);
                return pos;
            }

            // Other behaviours shift right and up by separate random amounts between m_minOffset
            // and m_maxOffset.
            float tempOffset = Random.Range(m_minOffset, m_maxOffset);
            pos += m_player.Aim.AimPivotTransform.right * tempOffset;

            tempOffset = Random.Range(m_minOffset, m_maxOffset);
            pos += Vector3.up * tempOffset;

            return pos;
        }        
    }
}
