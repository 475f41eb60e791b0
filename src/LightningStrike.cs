/*
 * Randomly flashes a lightning quad at its parent, more often the faster it moves. crtTimeStrike
 * drives a cycle: a strike sets it to TimeStrike + TimeDisableEffect. While it stays above
 * TimeDisableEffect the quad shows, faces the camera and jumps between positions. It then counts
 * down through zero into cooldown, and once below -TimeCoolOff a new roll is made.
 */
using UnityEngine;

public class LightningStrike : MonoBehaviour
{
	public float TimeStrike = 0.3f;
	public float TimeSwapQuads = 0.1f;
	public float TimeCoolOff = 5;
	public float TimeDisableEffect = 3;
	public float SpeedStrikeMin = 700;
	public float SpeedStrikeMax = 1000;

	public MeshRenderer Quad;
	public Transform[] QuadPositions;
	public Useful.EventReceivers[] StrikeReceivers;

	[HideInInspector]
	public bool Suspended;

	private float crtTimeStrike;
	private float crtTimeSwap;

	private Vector3 prevPos;
	
	// Use this for initialization
	void Start()
	{
		Quad.enabled = false;
		// The inspector values are divided by 3.6 to compare with the speed measured per second in
		// Update, so 700 becomes about 194.4.
		SpeedStrikeMin /= 3.6f;
		SpeedStrikeMax /= 3.6f;
	}

	public void SetStrikeParent(Transform parent, bool enableStrike)
	{
		transform.parent = parent;
		transform.localPosition = Vector3.zero;
		
		crtTimeStrike = 0;
		Quad.enabled = false;
		// Resetting to 0 means the first roll comes after TimeCoolOff.
		enabled = enableStrike;
	}

	void Update()
	{
		float dt = Time.deltaTime;
		if (crtTimeStrike < 0)
		{
			if ((crtTimeStrike < -TimeCoolOff) && (dt > 0) && !Suspended)
			{
				float speed = (transform.position - prevPos).magnitude / dt;
				// Speed maps to a chance from 0 at SpeedStrikeMin up to 0.5 at SpeedStrikeMax, so
				// a strike is never certain.
				float weight = Mathf.InverseLerp(SpeedStrikeMin, SpeedStrikeMax, speed) * 0.5f;
				if (weight > UnityEngine.Random.Range(0f, 1f))
				{
					crtTimeStrike = TimeStrike+TimeDisableEffect;
					crtTimeSwap = 0;
					
					FaceCamera();
					SelectNewQuadPos();
					Quad.enabled = true;
					
					// Each receiver is passed TimeDisableEffect.
					foreach (Useful.EventReceivers receivers in StrikeReceivers)
						receivers.SendMessage(TimeDisableEffect);
				}
				else
				{
					// A failed roll waits another half cooldown: with TimeCoolOff 5 it restarts
					// from -2.5 and rolls again 2.5 s later.
					crtTimeStrike = -TimeCoolOff*0.5f;
				}
			}
			else
			{
				crtTimeStrike -= dt;
			}
		}
		else if (crtTimeStrike > TimeDisableEffect)
		{
			crtTimeStrike -= dt;
			
			if (crtTimeStrike <= TimeDisableEffect)
			{
				Quad.enabled = false;
			}
			else
			{
				FaceCamera();
				
				crtTimeSwap += dt;
				if (crtTimeSwap >= TimeSwapQuads)
				{
					SelectNewQuadPos();
					crtTimeSwap = 0;
				}
			}
		}
		else
		{
			crtTimeStrike -= dt;
		}
		
		prevPos = transform.position;
	}
	
	private void FaceCamera()
	{
		Vector3 fwd = Camera.main.transform.position - transform.position;
		transform.rotation = Quaternion.LookRotation(fwd);
	}

	private void SelectNewQuadPos()
	{
		int idxPos = UnityEngine.Random.Range(0, QuadPositions.Length);
		Quad.transform.localPosition = QuadPositions[idxPos].localPosition;
		// The offset picks a quarter of the texture by index, so index 3 gives (0.5, 0.5);
		// changing sharedMaterial affects every renderer that shares it.
		Quad.sharedMaterial.mainTextureOffset = new Vector2((idxPos % 2) * 0.5f, (idxPos / 2) * 0.5f);
	}
}
