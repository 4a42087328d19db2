/*
 * Plays a one-shot particle effect textured with a sprite, then destroys its own GameObject.
 * Burst() plays the system as configured. Burst(count, total) emits total/count particles at once
 * and then one batch every 0.1 seconds until the count runs out. Start sets the lifetime to
 * duration plus start lifetime, and Update destroys the object once that much time has passed,
 * even if bursts remain.
 */
using UnityEngine;

public class ParticlesManager : MonoBehaviour {

	public ParticleSystem		particles;
	public Material				particleMaterial;
	public Sprite				materialImage;
	
	[HideInInspector]
	public int  burstsCount;
	[HideInInspector]
	public int	totalEmitAmount;
	[SerializeField]
	private Renderer particleRenderer;
	
	private bool 	isPlaying;
	private float 	timeAlive;
	private float	timeLeft;
	
	private float	nextBurstTimeLeft;
	private int		emitPerBurst;
	private float	burstsInteral = 0.1f;
	private Material materialInstance;
	
	void Start()
	{
		// Covers the emission period plus the lifetime of the last particle.
		timeAlive = particles.duration + particles.startLifetime;
	}

	/// <summary>
	/// The material copy is created with new Material, so it is destroyed here with the object.
	/// </summary>
	void OnDestroy()
	{
		if (materialInstance != null)
			Destroy(materialInstance);
	}

	public void Burst ()
	{
		SetImageToMaterial();
		particles.Play();
		isPlaying = true;
	}

	public void Burst (int burstsCnt, int totalEmit)
	{
		SetImageToMaterial();
		burstsCount = burstsCnt;
		totalEmitAmount = totalEmit;
		// Integer division: 10 total over 3 bursts emits 3 each, 9 in all. A count of zero throws
		// DivideByZeroException. The first batch goes out at once, hence the decrement.
		emitPerBurst = totalEmitAmount / burstsCount;
		isPlaying = true;
		
		particles.Emit(emitPerBurst);
		burstsCount--;
	}
	
	private void SetImageToMaterial ()
	{
		// Copies the shared material once, so later calls reuse the copy.
		if (materialInstance == null)
			materialInstance = new Material(particleMaterial);
		materialInstance.mainTexture = materialImage.texture;
		particleRenderer.material = materialInstance;
		
		Vector2 pos = materialImage.rect.position;
		// Maps the sprite's rect inside its atlas to UV space. A 128 by 128 rect at (256, 0) in a
		// 1024 by 512 texture gives offset (0.25, 0) and scale (0.125, 0.25).
		float offsetX = pos.x / materialImage.texture.width;
		float offsetY = pos.y / materialImage.texture.height;
		materialInstance.SetTextureOffset("_MainTex", new Vector2 (offsetX, offsetY));
		
		Vector2 size = materialImage.rect.size;
		float scaleX = size.x / materialImage.texture.width;
		float scaleY = size.y / materialImage.texture.height;
		materialInstance.SetTextureScale("_MainTex", new Vector2 (scaleX, scaleY));
	}

	void Update ()
	{
		if (!isPlaying)
			return;
		
		// timeLeft counts up the time elapsed since playing started.
		timeLeft += Time.deltaTime;

		nextBurstTimeLeft += Time.deltaTime;
		
		// When the count is zero, as after Burst() with no arguments, no extra batches are
		// emitted.
		if(nextBurstTimeLeft >= burstsInteral && burstsCount > 0) {

			nextBurstTimeLeft = 0;
			particles.Emit(emitPerBurst);
			burstsCount--;
		}
		
		if (timeLeft >= timeAlive) {
			Destroy (gameObject);
		}
	}
}
