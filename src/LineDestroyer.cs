using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Collidable object that will destroy the matched objects
/// Left node is NodeA, right node is NodeB
/// </summary>
public class LineDestroyer : LevelObject {
	
	public ParticleSystem NodeA, NodeB, LineA, LineB, BallEmptyA, BallEmptyB;

    public GameObject LinesContainer; // FX appear clipped without a 90 degrees rotation, use a container to present particles nicely
	public ScaleLerpAbility ScaleScript; // ability that handles the electricity node flickering above the input

	private bool _delayedObstacleMatch = false;

	private List<ParticleSystem> lineDestroyers = new List<ParticleSystem>();

    /// <summary>
    /// Lays out the line effects only after Awake has set the collider from the nodes' local
    /// positions.
    /// </summary>
    void Start()
    {
        Transform tempTransA = NodeA.transform;
        Transform tempTransB = NodeB.transform;

        //Determine how big line needs to be
        float angle = 0;

        // Swaps so tempTransA is always the leftmost node and the angle is measured left to right.
        if ( tempTransA.position.x > tempTransB.position.x) // look at which is right on x
        {
            Transform tempTrans = tempTransA;
            tempTransA = tempTransB;
            tempTransB = tempTrans;
        }

        // Vector3.Angle gives an unsigned angle from 0 to 180 against the x axis.
        angle = Vector3.Angle(tempTransB.position - tempTransA.position, new Vector3(1, 0, 0));

        // A right node lower than the left one means a clockwise line, so the angle is mapped into
        // 180 to 360; a 30 degree downward slope becomes 330.
        if (tempTransB.position.y < tempTransA.position.y)
        {
            angle = 360 - angle;
        }

        // Rotating as adjusted
        LinesContainer.transform.position = new Vector3(tempTransA.position.x, tempTransA.position.y, tempTransA.position.z);
        // Particle start rotation is in radians and runs opposite to the transform rotation, so
        // each emitter has the angle subtracted.
        tempTransA.Rotate(Vector3.forward, angle);
        LineA.startRotation -= angle * Mathf.Deg2Rad;

        tempTransB.rotation = tempTransA.rotation; // make rotation the same as 1, for collider and particle to match
        tempTransB.Rotate(Vector3.forward, 180); // multiple rotations on the same transform rotate it on top of itself, so make sure it starts physically correct
        LineB.startRotation -= (angle + 180) * Mathf.Deg2Rad;

        float dist = Vector3.Magnitude(tempTransA.position - tempTransB.position);

        // Longer lines get longer particle lifetimes: a distance of 5 adds 0.5 * (5 - 3) = 1
        // second.
        if (dist > 3.0f)
        {
            LineA.startLifetime += 0.5f * ( dist - 3.0f);
            LineB.startLifetime += 0.5f * (dist - 3.0f);
        }

        // One extra segment per 2 units of distance, truncated; a distance of 5.9 gives 2
        // segments, and under 2 gives none.
        int linesToSpawn = (int)dist / 2;
        float offset = 0.0f;

		lineDestroyers.Clear();

        for (int i = 0; i < linesToSpawn; i++)
        {
            FXHelper.Effect lineAddition = FXHelper.Instance.GetOrCreateEffect("FX_LineDestroyer");

            lineAddition.Fx.transform.parent = LinesContainer.transform;
            lineAddition.Fx.transform.localPosition = new Vector3(offset, 0.0f, 0.0f);
			
			lineDestroyers.Add(lineAddition.Fx);

            ParticleSystem[] rays = lineAddition.Fx.GetComponentsInChildren<ParticleSystem>();

            foreach (ParticleSystem ray in rays)
            {
                ray.startRotation -= angle * Mathf.Deg2Rad;
            }

            // Segments are placed along the container's local x before it is rotated.
            offset += 200f;
        }

        // The container is rotated last, so the segment offsets set above follow the line's
        // direction.
        LinesContainer.transform.eulerAngles = new Vector3(0,0,angle);
    }
	
	// For some monstrous reason, the engine calls Awake() before Start(),
	// and in this scenario Awake() modifies positions of the nodes, thus throwing the calculations in Start() off!
	// Error directly results in selecting the match late when line is usually removed
	protected override void Awake()
	{
		EdgeCollider2D collider = GetComponent<EdgeCollider2D>();
		
		// The collider edge is built from the nodes' local positions before Start rotates and
		// reorders them.
		collider.points = new [] {new Vector2(NodeA.transform.localPosition.x, NodeA.transform.localPosition.y), new Vector2(NodeB.transform.localPosition.x, NodeB.transform.localPosition.y)};
	}
    
    void Update()
    {
       // Holds a deferred match until the level is back in the Playing state.
       if (_delayedObstacleMatch && LevelManager.Instance != null && LevelManager.Instance.CurrentState == LevelManager.GameLogicStates.Playing)
       {
         _delayedObstacleMatch = false;
         LevelManager.Instance.RegisterObstacleMatch(typeof(LineDestroyerObject).ToString());
       }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
    	Debug.Log("******************** LINE DESTROYER: TRIGGERED *************************");
        if (other.gameObject.tag == "LineDestroyerObject")
        {
        	Debug.Log("************* LINE DESTROYER OBJECT **************");
        	
            if (LineA != null)
            {
                LineA.Stop();
            }
            if (LineB != null)
            {
                LineB.Stop();
            }
            if (BallEmptyA != null)
            {
                DestroyImmediate(BallEmptyA.gameObject);
            }
            if (BallEmptyB != null)
            {
                DestroyImmediate(BallEmptyB.gameObject);
            }

			// Destroying more particulary line stuff
			foreach(ParticleSystem lineDestroyer in lineDestroyers) 
			{
				lineDestroyer.Stop();
                Object.Destroy(lineDestroyer);
			}

            FXHelper.Instance.PlayInstantEffect("FX_LineDestroyerDisparition", NodeA.transform.position, Quaternion.identity);
            FXHelper.Instance.PlayInstantEffect("FX_LineDestroyerDisparition", NodeB.transform.position, Quaternion.identity);
            
            NodeA.Stop();
            NodeB.Stop();
            
            // During the UsingOhSpecialAbility tutorial step the match is held back and registered
            // later from Update.
            if(LevelManager.Instance != null && LevelManager.Instance.FTUEComponent != null && LevelManager.Instance.FTUEComponent is UsingOhSpecialAbility)
            {
            	Debug.Log("************* Obstacle match delayed... **************");
    			_delayedObstacleMatch = true;
            }
            else
            {
            	LevelManager.Instance.RegisterObstacleMatch(typeof(LineDestroyerObject).ToString());
            }
            
            Object.Destroy(other.gameObject);
            
            // Disabling the trigger makes the teardown run only once.
            GetComponent<Collider2D>().enabled = false;
        }
    }
}
