/*
 * Turns Unity's per-object messages into assignable callbacks: each message method Unity finds on
 * this component calls the public delegate field paired with it. Code that adds this component can
 * then attach behaviour to a GameObject by assigning lambdas instead of writing a subclass. Every
 * field starts as a lambda, mostly a no-op, so a message that no one hooked does nothing and does
 * not throw. Setting a field to null makes the next matching message throw a
 * NullReferenceException. Unity finds these methods by name, so declaring them makes Unity send
 * the messages, at some cost, even when the delegate is empty.
 */
using System;

using UnityEngine;

namespace Script
{
    public class UnityObject : MonoBehaviour
    {
        /// <summary>
        /// Unity calls Awake, and OnEnable if enabled, from inside AddComponent on an active
        /// GameObject, so delegates assigned after AddComponent returns miss them for that
        /// instance. Start runs later, so StartAction can still be set in time.
        /// </summary>
        public void Awake() => AwakeAction();
        /// <summary>
        /// Field initializers run when the instance is constructed, so this default exists before
        /// Unity sends any message.
        /// </summary>
        public Action AwakeAction = () => { };
        /// <summary>
        /// Unity runs this at the fixed physics timestep, so it can run zero or several times in
        /// one rendered frame.
        /// </summary>
        public void FixedUpdate() => FixedUpdateAction();
        public Action FixedUpdateAction = () => { };
        /// <summary>
        /// Unity runs this after every object's Update in the same frame, so the delegate sees
        /// state those updates have already moved.
        /// </summary>
        public void LateUpdate() => LateUpdateAction();
        public Action LateUpdateAction = () => { };
        /// <summary>
        /// layerIndex names the Animator layer being solved. Unity sends this only for layers that
        /// have IK Pass turned on.
        /// </summary>
        public void OnAnimatorIK(int layerIndex) => OnAnimatorIKAction(layerIndex);
        public Action<int> OnAnimatorIKAction = (layerIndex) => { };
        public void OnAnimatorMove() => OnAnimatorMoveAction();
        public Action OnAnimatorMoveAction = () => { };
        public void OnApplicationFocus(bool hasFocus) => OnApplicationFocusAction(hasFocus);
        public Action<bool> OnApplicationFocusAction = (hasFocus) => { };
        public void OnApplicationPause(bool pauseStatus) => OnApplicationPauseAction(pauseStatus);
        public Action<bool> OnApplicationPauseAction = (pauseStatus) => { };
        public void OnApplicationQuit() => OnApplicationQuitAction();
        public Action OnApplicationQuitAction = () => { };
        /// <summary>
        /// Declaring this method inserts the object into the audio filter chain. Unity calls it on
        /// the audio thread, not the main thread, so the delegate must not touch most Unity APIs.
        /// Samples in data are interleaved: with channels = 2, data[0] is left and data[1] right.
        /// </summary>
        public void OnAudioFilterRead(float[] data, int channels) => OnAudioFilterReadAction(data, channels);
        public Action<float[], int> OnAudioFilterReadAction = (data, channel) => { };
        /// <summary>
        /// Unity sends these two visibility messages only when a Renderer on this object starts or
        /// stops being seen by any camera.
        /// </summary>
        public void OnBecameInvisible() => OnBecameInvisibleAction();
        public Action OnBecameInvisibleAction = () => { };
        public void OnBecameVisible() => OnBecameVisibleAction();
        public Action OnBecameVisibleAction = () => { };
        /// <summary>
        /// Collision messages need a Rigidbody on at least one of the two objects and non-trigger
        /// colliders on both.
        /// </summary>
        public void OnCollisionEnter(Collision collision) => OnCollisionEnterAction(collision);
        public Action<Collision> OnCollisionEnterAction = (collision) => { };
        public void OnCollisionEnter2D(Collision2D collision) => OnCollisionEnter2DAction(collision);
        public Action<Collision2D> OnCollisionEnter2DAction = (collision) => { };
        public void OnCollisionExit(Collision collision) => OnCollisionExitAction(collision);
        public Action<Collision> OnCollisionExitAction = (collision) => { };
        public void OnCollisionExit2D(Collision2D collision) => OnCollisionExit2DAction(collision);
        public Action<Collision2D> OnCollisionExit2DAction = (collision) => { };
        public void OnCollisionStay(Collision collision) => OnCollisionStayAction(collision);
        public Action<Collision> OnCollisionStayAction = (collision) => { };
        public void OnCollisionStay2D(Collision2D collision) => OnCollisionStay2DAction(collision);
        public Action<Collision2D> OnCollisionStay2DAction = (collision) => { };
        public void OnConnectedToServer() => OnConnectedToServerAction();
        public Action OnConnectedToServerAction = () => { };
        public void OnControllerColliderHit(ControllerColliderHit hit) => OnControllerColliderHitAction(hit);
        public Action<ControllerColliderHit> OnControllerColliderHitAction = (hit) => { };
        public void OnDestroy() => OnDestroyAction();
        public Action OnDestroyAction = () => { };
        public void OnDisable() => OnDisableAction();
        public Action OnDisableAction = () => { };
        public void OnDrawGizmos() => OnDrawGizmosAction();
        public Action OnDrawGizmosAction = () => { };
        public void OnDrawGizmosSelected() => OnDrawGizmosSelectedAction();
        public Action OnDrawGizmosSelectedAction = () => { };
        public void OnEnable() => OnEnableAction();
        public Action OnEnableAction = () => { };
        /// <summary>
        /// Unity can call this several times in one frame, once for each GUI event, so the delegate
        /// should not assume one call per frame.
        /// </summary>
        public void OnGUI() => OnGUIAction();
        public Action OnGUIAction = () => { };
        public void OnJointBreak(float breakForce) => OnJointBreakAction(breakForce);
        public Action<float> OnJointBreakAction = (breakForce) => { };
        public void OnJointBreak2D(Joint2D brokenJoint) => OnJointBreak2DAction(brokenJoint);
        public Action<Joint2D> OnJointBreak2DAction = (brokenJoint) => { };
        /// <summary>
        /// Unity sends mouse messages only when this object has a Collider that the mouse ray hits.
        /// </summary>
        public void OnMouseDown() => OnMouseDownAction();
        public Action OnMouseDownAction = () => { };
        public void OnMouseDrag() => OnMouseDragAction();
        public Action OnMouseDragAction = () => { };
        public void OnMouseEnter() => OnMouseEnterAction();
        public Action OnMouseEnterAction = () => { };
        public void OnMouseExit() => OnMouseExitAction();
        public Action OnMouseExitAction = () => { };
        public void OnMouseOver() => OnMouseOverAction();
        public Action OnMouseOverAction = () => { };
        public void OnMouseUp() => OnMouseUpAction();
        public Action OnMouseUpAction = () => { };
        public void OnMouseUpAsButton() => OnMouseUpAsButtonAction();
        public Action OnMouseUpAsButtonAction = () => { };
        /// <summary>
        /// On a particle system's object, gameObject is the object its particles hit. On a
        /// collider's object, it is the particle system's object.
        /// </summary>
        public void OnParticleCollision(GameObject gameObject) => OnParticleCollisionAction(gameObject);
        public Action<GameObject> OnParticleCollisionAction = (gameObject) => { };
        public void OnParticleSystemStopped() => OnParticleSystemStoppedAction();
        public Action OnParticleSystemStoppedAction = () => { };
        public void OnParticleTrigger() => OnParticleTriggerAction();
        public Action OnParticleTriggerAction = () => { };
        public void OnParticleUpdateJobScheduled() => OnParticleUpdateJobScheduledAction();
        public Action OnParticleUpdateJobScheduledAction = () => { };
        public void OnPostRender() => OnPostRenderAction();
        public Action OnPostRenderAction = () => { };
        public void OnPreCull() => OnPreCullAction();
        public Action OnPreCullAction = () => { };
        public void OnPreRender() => OnPreRenderAction();
        public Action OnPreRenderAction = () => { };
        /// <summary>
        /// Only a camera's object receives this. Declaring the method makes the camera pass its
        /// image through here, and dest is what the camera outputs; the default handler copies src
        /// to it unchanged.
        /// </summary>
        public void OnRenderImage(RenderTexture src, RenderTexture dest) => OnRenderImageAction(src, dest);
        /// <summary>
        /// A replacement takes over producing the camera's image, so it has to write dest itself,
        /// for example by its own Graphics.Blit call through a material.
        /// </summary>
        public Action<RenderTexture, RenderTexture> OnRenderImageAction = (src, dest) => Graphics.Blit(src, dest);
        public void OnRenderObject() => OnRenderObjectAction();
        public Action OnRenderObjectAction = () => { };
        public void OnServerInitialized() => OnServerInitializedAction();
        public Action OnServerInitializedAction = () => { };
        public void OnTransformChildrenChanged() => OnTransformChildrenChangedAction();
        public Action OnTransformChildrenChangedAction = () => { };
        public void OnTransformParentChanged() => OnTransformParentChangedAction();
        public Action OnTransformParentChangedAction = () => { };
        /// <summary>
        /// Trigger messages need a collider marked as a trigger and a Rigidbody on one of the pair.
        /// </summary>
        public void OnTriggerEnter(Collider collider) => OnTriggerEnterAction(collider);
        public Action<Collider> OnTriggerEnterAction = (collider) => { };
        public void OnTriggerEnter2D(Collider2D collider) => OnTriggerEnter2DAction(collider);
        public Action<Collider2D> OnTriggerEnter2DAction = (collider) => { };
        public void OnTriggerExit(Collider collider) => OnTriggerExitAction(collider);
        public Action<Collider> OnTriggerExitAction = (collider) => { };
        public void OnTriggerExit2D(Collider2D collider) => OnTriggerExit2DAction(collider);
        public Action<Collider2D> OnTriggerExit2DAction = (collider) => { };
        public void OnTriggerStay(Collider collider) => OnTriggerStayAction(collider);
        public Action<Collider> OnTriggerStayAction = (collider) => { };
        public void OnTriggerStay2D(Collider2D collider) => OnTriggerStay2DAction(collider);
        public Action<Collider2D> OnTriggerStay2DAction = (collider) => { };
        /// <summary>
        /// Unity calls OnValidate and Reset in the editor, often before play-mode code has run, so
        /// usually only the default no-op delegates are there to receive them.
        /// </summary>
        public void OnValidate() => OnValidateAction();
        public Action OnValidateAction = () => { };
        public void OnWillRenderObject() => OnWillRenderObjectAction();
        public Action OnWillRenderObjectAction = () => { };
        public void Reset() => ResetAction();
        public Action ResetAction = () => { };
        public void Start() => StartAction();
        public Action StartAction = () => { };
        /// <summary>
        /// Unity runs this once each rendered frame while the component is enabled.
        /// </summary>
        public void Update() => UpdateAction();
        public Action UpdateAction = () => { };
    }
}
