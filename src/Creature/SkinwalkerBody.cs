/*
 * Reshapes and animates a humanoid rig on top of its Animator each frame. Awake finds the humanoid
 * bones, records scaled rest offsets for the forearms, hands and head, and rescales the hands and
 * head once. Start builds two eye spheres. Update measures real ground speed and drives the
 * Animator's "Speed" and "MoveRate" parameters. LateUpdate re-imposes the stored offsets and adds
 * world-space rotations for hunch, attack, reveal, dodge and head twitch. Callers switch modes
 * through SetLurking and SetAgitated, and start the PlayAttack, PlayReveal and PlayDodge
 * one-shots, which run on countdown timers that LateUpdate decrements.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Project.Creature
{
    /// <summary>
    /// Gives the imported human model the skinwalker's shape and movement: longer arms and neck, larger hands, a smaller head
    /// with two small eyes, a forward-bent waist, and a constant twitching of the head. Applied over the skeleton's animation
    /// in LateUpdate, so it composes with the walk and run clips instead of fighting them.
    ///
    /// The arms are lengthened through the bones' rest offsets rather than by scaling, which makes them skeletally longer
    /// end to end.
    /// </summary>
    [DisallowMultipleComponent]
    public class SkinwalkerBody : MonoBehaviour
    {
        [Header( "Proportions" )]
        [Tooltip( "Üst kol ve ön kol uzunluğu çarpanı." )]
        [SerializeField] float armStretch = 1.32f;
        [Tooltip( "Boyun uzunluğu çarpanı." )]
        [SerializeField] float neckStretch = 1.8f;
        /// <summary>
        /// Multiplies the hand bones' localScale once in Awake, so finger bones parented to them
        /// grow too.
        /// </summary>
        [SerializeField] float handScale = 1.5f;
        [SerializeField] float headScale = 0.92f;
        [Header( "Posture (degrees)" )]
        [SerializeField] float walkHunch = 16f;
        [SerializeField] float runHunch = 30f;
        [SerializeField] float lurkHunch = 42f;
        [SerializeField] float headTilt = 12f;
        [Header( "Twitch" )]
        [Tooltip( "Başın ani seğirmesi (derece)." )]
        [SerializeField] float twitchAngle = 28f;
        [SerializeField] Vector2 twitchInterval = new Vector2( 1.2f, 4f );
        [SerializeField] float twitchSeconds = 0.13f;
        [Header( "Animator" )]
        [Tooltip( "Yürümeden koşmaya geçilen hız (m/sn). Controller'daki geçişle aynıdır." )]
        [SerializeField] float runThreshold = 4.1f;
        /// <summary>
        /// Ground speed in m/s at which each clip plays at rate 1; Update divides measured speed by
        /// one of these.
        /// </summary>
        [SerializeField] float walkClipSpeed = 1.4f;
        [SerializeField] float runClipSpeed = 3.6f;
        [SerializeField] float eyeSize = 0.028f;

        [Header( "Eyes" )]
        [SerializeField] Material eyeMaterial;

        [Header( "Attack" )]
        [SerializeField] float attackSeconds = 0.42f;
        [Tooltip( "Pusudan fırlama hareketinin süresi (sn): geriye kasılır, iki kolunu açıp öne atılır." )]
        [SerializeField] float revealSeconds = 0.75f;
        [Tooltip( "Mermiden yana sıyrılırken gövdenin eğilme süresi (sn)." )]
        [SerializeField] float dodgeLeanSeconds = 0.32f;

        readonly List<GameObject> eyes = new List<GameObject>();
        /// <summary>
        /// Kept even before the eyes exist, so BuildEyes creates them already shown or hidden to
        /// match.
        /// </summary>
        bool eyesOpen = true;

        public void SetLurking( bool value ) => lurking = value;
        public void SetAgitated( bool value ) => agitated = value;
        /// <summary>
        /// Restarts the attack timer from full even if an attack is already playing.
        /// </summary>
        public void PlayAttack() => attackTimer = attackSeconds;

        /// <summary>Ambush pounce: the body first arches back, then lunges forward with both arms raised.</summary>
        public void PlayReveal() => revealTimer = revealSeconds;

        /// <summary>Mermiden yana sıyrılma: gövde mermi yönüne doğru eğilip yerine gelir (side: +1 sağ, -1 sol).</summary>
        public void PlayDodge( float side )
        {
            // Any non-negative side, including zero, counts as +1.
            dodgeSide = side >= 0f ? 1f : -1f;
            dodgeTimer = dodgeLeanSeconds;
        }

        /// <summary>Shows or hides the eyes.</summary>
        public void SetEyesOpen( bool open )
        {
            // Skips repeated SetActive calls when the state is unchanged.
            if ( eyesOpen == open ) return;
            eyesOpen = open;
            foreach ( var eye in eyes ) if ( eye != null ) eye.SetActive( open );
        }

        public Animator BodyAnimator => animator;

        Animator animator;
        Transform spine, chest, neck, head;
        Transform rightUpperArm, rightLowerArm, leftUpperArm, leftLowerArm;
        float revealTimer;
        float dodgeTimer;
        float dodgeSide;

        /// <summary>
        /// One entry per lengthened bone, holding its target localPosition computed once in Awake.
        /// </summary>
        StretchedBone[] stretched;
        /// <summary>
        /// lastPosition and smoothedSpeed are written by Update and read by LateUpdate for the
        /// hunch blend.
        /// </summary>
        Vector3 lastPosition;
        float smoothedSpeed;
        float hunch;

        bool lurking;
        bool agitated;
        float nextTwitchTime;
        float twitchEnd;
        float twitchYaw;
        float attackTimer;

        /// <summary>
        /// Takes effect only if called before Start, because the eyes are built once there and
        /// ignore later changes.
        /// </summary>
        public void SetEyeMaterial( Material material )
        {
            eyeMaterial = material;
        }

        void Awake()
        {
            animator = GetComponentInChildren<Animator>();
            lastPosition = transform.position;

            // Humanoid bone lookups need a human avatar. Disabling the component also keeps Start,
            // Update and LateUpdate from running, so the null stretched array is never read.
            if ( animator == null || !animator.isHuman )
            {
                enabled = false;
                return;
            }

            spine = animator.GetBoneTransform( HumanBodyBones.Spine );
            chest = animator.GetBoneTransform( HumanBodyBones.Chest );
            neck = animator.GetBoneTransform( HumanBodyBones.Neck );
            head = animator.GetBoneTransform( HumanBodyBones.Head );
            rightUpperArm = animator.GetBoneTransform( HumanBodyBones.RightUpperArm );
            rightLowerArm = animator.GetBoneTransform( HumanBodyBones.RightLowerArm );
            leftUpperArm = animator.GetBoneTransform( HumanBodyBones.LeftUpperArm );
            leftLowerArm = animator.GetBoneTransform( HumanBodyBones.LeftLowerArm );

            // Offsets are captured from the imported pose before any animation runs. With a neck
            // present, the head's offset from the neck is lengthened, which lengthens the neck.
            stretched = new[]
            {
                Stretch( HumanBodyBones.LeftLowerArm, armStretch ),
                Stretch( HumanBodyBones.RightLowerArm, armStretch ),
                Stretch( HumanBodyBones.LeftHand, armStretch ),
                Stretch( HumanBodyBones.RightHand, armStretch ),
                Stretch( neck != null ? HumanBodyBones.Head : HumanBodyBones.Neck, neckStretch )
            };

            ScaleBone( HumanBodyBones.LeftHand, handScale );
            ScaleBone( HumanBodyBones.RightHand, handScale );
            ScaleBone( HumanBodyBones.Head, headScale );
        }

        void Start()
        {
            ApplyStretch();
            BuildEyes();
            nextTwitchTime = Time.time + Random.Range( twitchInterval.x, twitchInterval.y );
        }

        /// <summary>
        /// A bone paired with the fixed localPosition that ApplyStretch forces on it.
        /// </summary>
        struct StretchedBone
        {
            public Transform Bone;
            public Vector3 Position;
        }

        StretchedBone Stretch( HumanBodyBones id, float factor )
        {
            Transform bone = animator.GetBoneTransform( id );
            // Scaling the rest offset moves the child joint farther from its parent along the same
            // direction: a 0.25 m forearm offset times 1.32 becomes 0.33 m.
            return new StretchedBone { Bone = bone, Position = bone != null ? bone.localPosition * factor : Vector3.zero };
        }

        void ScaleBone( HumanBodyBones id, float scale )
        {
            Transform bone = animator.GetBoneTransform( id );
            if ( bone != null ) bone.localScale *= scale;
        }

        void ApplyStretch()
        {
            foreach ( var bone in stretched ) if ( bone.Bone != null ) bone.Bone.localPosition = bone.Position;
        }

        /// <summary>
        /// Nothing is built without a head bone and a material, and nothing retries later.
        /// </summary>
        void BuildEyes()
        {
            if ( head == null || eyeMaterial == null ) return;

            foreach ( float side in new[] { -1f, 1f } )
            {
                var eye = GameObject.CreatePrimitive( PrimitiveType.Sphere );
                eye.name = "Skinwalker_Eye";
                // The collider is removed so the eyes take no part in physics or raycasts.
                Destroy( eye.GetComponent<Collider>() );
                eye.GetComponent<Renderer>().sharedMaterial = eyeMaterial;
                eye.GetComponent<Renderer>().shadowCastingMode = ShadowCastingMode.Off;
                // Placed from the head using the creature root's axes: 0.1 m forward, 0.05 m up,
                // and 0.04 m to each side.
                eye.transform.position = head.position + transform.forward * 0.1f + transform.up * 0.05f
                    + transform.right * ( side * 0.04f );
                eye.transform.rotation = transform.rotation;
                eye.transform.localScale = Vector3.one * eyeSize;
                // worldPositionStays keeps the world placement and the world size eyeSize, even
                // though the head was scaled in Awake.
                eye.transform.SetParent( head, true );
                eye.SetActive( eyesOpen );
                eyes.Add( eye );
            }
        }

        void Update()
        {
            float dt = Time.deltaTime;
            // A zero timestep, as when paused, would divide by zero in the speed calculation.
            if ( dt <= 0f || animator == null ) return;

            // Real movement speed from this frame's displacement, so the animation need not be root-motion synced.
            Vector3 delta = transform.position - lastPosition;
            // Vertical motion is dropped, so falling or climbing does not read as running.
            delta.y = 0f;
            lastPosition = transform.position;
            // Frame-rate-independent smoothing: at 60 fps the blend factor is 1 - e^-0.2 ≈ 0.18
            // per frame.
            smoothedSpeed = Mathf.Lerp( smoothedSpeed, delta.magnitude / dt, 1f - Mathf.Exp( -12f * dt ) );

            animator.SetFloat( "Speed", smoothedSpeed );
            float clipSpeed = smoothedSpeed > runThreshold ? runClipSpeed : walkClipSpeed;
            // Matches playback rate to real speed. At 2.8 m/s on the walk clip the rate is 2.8 /
            // 1.4 = 2.0; at 5 m/s on the run clip it is 5 / 3.6 ≈ 1.39. The result is clamped to
            // 0.6–2.4.
            animator.SetFloat( "MoveRate", Mathf.Clamp( smoothedSpeed / Mathf.Max( 0.1f, clipSpeed ), 0.6f, 2.4f ) );
        }

        void LateUpdate()
        {
            float dt = Time.deltaTime;

            // The animation resets the bones every frame, so the stretched offsets are applied again.
            ApplyStretch();

            // Lurking fixes the target at lurkHunch. Otherwise it blends from walkHunch to
            // runHunch between 2 and 5 m/s: 3.5 m/s gives halfway, 23°.
            float target = lurking ? lurkHunch : Mathf.Lerp( walkHunch, runHunch, Mathf.InverseLerp( 2f, 5f, smoothedSpeed ) );
            hunch = Mathf.Lerp( hunch, target, 1f - Mathf.Exp( -5f * dt ) );

            float reveal = 0f;
            if ( revealTimer > 0f )
            {
                revealTimer = Mathf.Max( 0f, revealTimer - dt );
                float t = 1f - revealTimer / Mathf.Max( 0.05f, revealSeconds );
                // The reveal overrides the smoothed hunch. Over the first 30% the body arches from
                // lurkHunch back to -24°, then lunges to runHunch + 14 = 44°. Smoothing resumes
                // from the final value.
                hunch = t < 0.3f ? Mathf.Lerp( lurkHunch, -24f, t / 0.3f ) : Mathf.Lerp( -24f, runHunch + 14f, ( t - 0.3f ) / 0.7f );
                // Weight eases in to 1 by the halfway point, holds, then fades to 0 over the last
                // 15% of the reveal.
                reveal = Mathf.Sin( Mathf.Clamp01( t / 0.5f ) * Mathf.PI * 0.5f ) * ( 1f - Mathf.Clamp01( ( t - 0.85f ) / 0.15f ) );
            }

            attackTimer = Mathf.Max( 0f, attackTimer - dt );
            // A sine bump from 0 through 1 at mid-attack and back to 0; at its peak it adds 16° of
            // hunch and 115° of right-arm swing.
            float attack = Mathf.Sin( Mathf.Clamp01( 1f - attackTimer / Mathf.Max( 0.05f, attackSeconds ) ) * Mathf.PI );
            // With the timer at zero the formula gives sin(π), which is not exactly zero, so it is
            // forced to zero.
            if ( attackTimer <= 0f ) attack = 0f;

            Vector3 hunchAxis = transform.right;
            float forwardHunch = hunch + attack * 16f;
            // Pre-multiplying applies the turn in world space about the creature's right axis, on
            // top of the animated pose. The hunch is split evenly between spine and chest when
            // both exist.
            if ( spine != null ) spine.rotation = Quaternion.AngleAxis( forwardHunch * ( chest != null ? 0.5f : 1f ), hunchAxis ) * spine.rotation;
            if ( chest != null )
            {
                chest.rotation = Quaternion.AngleAxis( forwardHunch * 0.5f, hunchAxis ) * chest.rotation;
            }

            if ( dodgeTimer > 0f )
            {
                dodgeTimer = Mathf.Max( 0f, dodgeTimer - dt );
                // A sine bump peaking at 34° halfway through the dodge, signed by dodgeSide. Sixty
                // percent of it goes to the spine and forty percent to the chest, about the
                // forward axis.
                float lean = Mathf.Sin( ( 1f - dodgeTimer / Mathf.Max( 0.05f, dodgeLeanSeconds ) ) * Mathf.PI ) * 34f * dodgeSide;
                Vector3 leanAxis = transform.forward;
                if ( spine != null ) spine.rotation = Quaternion.AngleAxis( -lean * 0.6f, leanAxis ) * spine.rotation;
                if ( chest != null ) chest.rotation = Quaternion.AngleAxis( -lean * 0.4f, leanAxis ) * chest.rotation;
            }

            if ( head != null )
            {
                UpdateTwitch();
                // During the reveal the head jerks randomly and is thrown back.
                float jerk = reveal > 0f ? Random.Range( -20f, 20f ) * reveal : 0f;
                // Reading right to left, the head first counter-rotates 70% of the hunch to stay
                // partly level. Then it tilts sideways, is thrown back during a reveal, and
                // finally yaws about world up. Reordering the factors changes the resulting pose.
                head.rotation = Quaternion.AngleAxis( twitchYaw + jerk, Vector3.up )
                    * Quaternion.AngleAxis( -28f * reveal, hunchAxis )
                    * Quaternion.AngleAxis( headTilt, transform.forward )
                    * Quaternion.AngleAxis( -hunch * 0.7f, hunchAxis )
                    * head.rotation;
            }

            // Attack swings only the right arm. The reveal raises both arms 150° and takes the
            // larger of the two where they overlap.
            float armSwing = Mathf.Max( 115f * attack, 150f * reveal );
            if ( armSwing > 0f )
            {
                if ( rightUpperArm != null ) rightUpperArm.rotation = Quaternion.AngleAxis( -armSwing, hunchAxis ) * rightUpperArm.rotation;
                if ( rightLowerArm != null ) rightLowerArm.rotation = Quaternion.AngleAxis( -Mathf.Max( 35f * attack, 20f * reveal ), hunchAxis ) * rightLowerArm.rotation;
            }
            if ( reveal > 0f )
            {
                if ( leftUpperArm != null ) leftUpperArm.rotation = Quaternion.AngleAxis( -150f * reveal, hunchAxis ) * leftUpperArm.rotation;
                if ( leftLowerArm != null ) leftLowerArm.rotation = Quaternion.AngleAxis( -20f * reveal, hunchAxis ) * leftLowerArm.rotation;
            }
        }

        /// <summary>
        /// Holds a random yaw for twitchSeconds, then returns to zero until the next scheduled
        /// twitch.
        /// </summary>
        void UpdateTwitch()
        {
            if ( Time.time >= nextTwitchTime )
            {
                twitchYaw = Random.Range( -twitchAngle, twitchAngle );
                twitchEnd = Time.time + twitchSeconds;
                // Agitation shortens only the interval scheduled at this moment: the default 1.2–4
                // s becomes 0.48–1.6 s.
                float pace = agitated ? 0.4f : 1f;
                nextTwitchTime = Time.time + Random.Range( twitchInterval.x, twitchInterval.y ) * pace;
            }
            if ( Time.time >= twitchEnd ) twitchYaw = 0f;
        }
    }
}
