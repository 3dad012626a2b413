/*
 * Keeps a ball's trail and selection particle systems following its model and tinted to match it.
 * Every frame both particle objects are moved onto the model's position. ChangeColor sets their
 * start color and swaps the renderer's shared material. Released shows both particle objects and,
 * while the ball is active, hides them again one second later through a coroutine.
 */
using UnityEngine;
using System.Collections;

public class GravityBall : MonoBehaviour {

    public SkinnedMeshRenderer MeshRenderer;
    public Material BaseMaterial;
    public Transform BallModelTransform;
    public ParticleSystem TrailParticle;
    public ParticleSystem SelectParticle;

    private float _time = 0f;
    private float _lerpRatio = 0f;
    private float _fadeDuration = 0f;

    void Awake(){
    }

    void Update(){
        // Runs once per frame, so the particles never lag behind the model by more than a frame.
        SetPosition();
    }

    public void ChangeColor(Color c, Material mat){
        SetParticlesColor(c);

        MeshRenderer.sharedMaterial = mat;
    }

    public void Released(){
        if(TrailParticle != null && SelectParticle != null){
            SelectParticle.gameObject.SetActive(true);
            TrailParticle.gameObject.SetActive(true);

            // Unity cannot start a coroutine on an inactive GameObject, so the delayed hide is
            // only scheduled while the ball is active.
            if(gameObject.activeSelf){
                StartCoroutine("WaitForResetParticles");
            }
        }
    }

    void SetBallMaterial(Material mat){
            Material mat2 = MeshRenderer.sharedMaterial;

            mat2 = mat;

            MeshRenderer.sharedMaterial = mat2;
    }


    void SetPosition(){
        // Does nothing if any of the three references is unassigned.
        if(BallModelTransform != null && TrailParticle != null && SelectParticle != null){
            TrailParticle.transform.position  = BallModelTransform.position;
            SelectParticle.transform.position = BallModelTransform.position;
        }
    }

    void SetParticlesColor(Color c){
        // The new start color applies only to particles emitted from now on; particles already
        // alive keep their old color.
        TrailParticle.GetComponent<ParticleSystem>().startColor = c;
        SelectParticle.GetComponent<ParticleSystem>().startColor = c;
    }

    IEnumerator WaitForResetParticles(){
        // Calling Released again starts another coroutine, and each one hides both objects one
        // second after its own start.
        yield return new WaitForSeconds(1f);
        TrailParticle.gameObject.SetActive(false);
        SelectParticle.gameObject.SetActive(false);
    }
}
