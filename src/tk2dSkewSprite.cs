/*
 * Builds slanted and scaled vertex layouts for a sprite mesh. SetCurrentSkewPositions and
 * SetTargetSkewPositions fill two cached arrays from an appearance, and SetPositions blends them
 * by skewProgress. An exact tk2dAnimatedSkewSprite instead computes its slant directly from skewX,
 * skewY and _scale. SetupSkewPositions resizes the cached arrays to the vertex count before any
 * use, and RebuildMesh triggers UpdateVertices.
 */
using UnityEngine;

public class tk2dSkewSprite : tk2dSprite
{
    public float 	skewX;
    public float 	skewY;
	
	public float 	offsetX;
	public float 	offsetY;

	public float    skewProgress;
	/// <summary>
	/// These are the start and target layouts for the blend; if they were never filled,
	/// SetPositions allocates them fresh and blends zero x and y.
	/// </summary>
	private Vector3[] currentSkewPositions;
    private Vector3[] targetSkewPositions;
	
	public new void Start()
	{
	}

	new static public tk2dSkewSprite AddComponent(GameObject go, tk2dSpriteCollectionData spriteCollection, int spriteId)
	{
		return AddComponent<tk2dSkewSprite>(go, spriteCollection, spriteId);
	}

	/// <summary>
	/// An array is reallocated only when it is missing or its length no longer matches
	/// GetNumVertices(); otherwise its contents are kept.
	/// </summary>
	public void SetupSkewPositions()
	{
		if(currentSkewPositions == null || currentSkewPositions.Length != GetNumVertices())
	        currentSkewPositions = new Vector3[GetNumVertices()];

		if(targetSkewPositions == null || targetSkewPositions.Length != GetNumVertices())
	        targetSkewPositions = new Vector3[GetNumVertices()];
	}

	public void SetCurrentSkewPositions(SpiffySpriteAppearance appearance)
	{
		SetupSkewPositions();
		SetSkewPositions(appearance, currentSkewPositions);
	}

	public void SetTargetSkewPositions(SpiffySpriteAppearance appearance)
	{
		SetupSkewPositions();
		SetSkewPositions(appearance, targetSkewPositions);
	}

	
	private void SetSkewPositions(SpiffySpriteAppearance appearance, Vector3[] positionsArray)
	{
		SetupSkewPositions();
		
		tk2dSpriteDefinition	spriteDef = collection.spriteDefinitions[spriteId];

		int numVertices = GetNumVertices();
		for(int i = 0; i < numVertices; i++)
        {   
			// Only one axis slants at a time; when both skews are nonzero or both are zero,
			// vertices are only scaled.
			if(appearance.skewX != 0 && appearance.skewY == 0)
			{
				// Example with skewX 30, offsetY 0, scaleY 1 and vertex y 1: the distance is 1,
				// xDelta is sin 30° = 0.5, yDelta is 1 - cos 30° ≈ 0.134, so the vertex moves
				// right 0.5 and ends at y ≈ 0.866.
				float skewRadians = appearance.skewX * Mathf.Deg2Rad;
				float distanceFromBase = ((spriteDef.positions[i].y - (-offsetY)) * appearance.scaleY);
				float xDelta = Mathf.Sin(skewRadians) * distanceFromBase;               
				float yDelta = distanceFromBase - (Mathf.Cos(skewRadians) * distanceFromBase);
	        	positionsArray[i].x = (spriteDef.positions[i].x * appearance.scaleX) + xDelta;
				positionsArray[i].y = (spriteDef.positions[i].y * appearance.scaleY) - yDelta;
			}
			else if(appearance.skewX == 0 && appearance.skewY != 0)
			{
				float skewRadians = appearance.skewY * Mathf.Deg2Rad;
				// A Y slant pivots about the line x = offsetX, whereas an X slant measures from y
				// = -offsetY.
				float distanceFromBase = ((spriteDef.positions[i].x - offsetX) * appearance.scaleX);
				float xDelta =  distanceFromBase - (Mathf.Cos(skewRadians) * distanceFromBase);
				float yDelta = Mathf.Sin(skewRadians) * distanceFromBase;               
	        	positionsArray[i].x = (spriteDef.positions[i].x * appearance.scaleX) - xDelta;
				positionsArray[i].y = (spriteDef.positions[i].y * appearance.scaleY) + yDelta;
			}
			else
			{
				positionsArray[i].x = spriteDef.positions[i].x * appearance.scaleX;
				positionsArray[i].y = spriteDef.positions[i].y * appearance.scaleY;
			}
			// Depth ignores the appearance and uses the sprite's own z scale.
			positionsArray[i].z = spriteDef.positions[i].z * _scale.z;
		}
	}

	protected override void SetPositions(Vector3[] positions, Vector3[] normals, Vector4[] tangents)
	{
		SetupSkewPositions();
		
		tk2dSpriteDefinition	spriteDef = collection.spriteDefinitions[spriteId];

		int numVertices = GetNumVertices();
        for (int i = 0; i < positions.Length; i++)
        {
			// This is an exact type match, so only tk2dAnimatedSkewSprite itself uses the live
			// skew fields, and every other type blends the cached arrays.
			if(GetType() == typeof(tk2dAnimatedSkewSprite))
			{
				if(skewX != 0 && skewY == 0)
				{
					float skewRadians = skewX * Mathf.Deg2Rad;
					float distanceFromBase = ((spriteDef.positions[i].y - (-offsetY)) * _scale.y);
					float xDelta = Mathf.Sin(skewRadians) * distanceFromBase;               
					float yDelta = distanceFromBase - (Mathf.Cos(skewRadians) * distanceFromBase);
					positions[i].x = (spriteDef.positions[i].x * _scale.x) + xDelta;
					// Height is rebuilt from the -offsetY base rather than from the scaled vertex
					// y.
					positions[i].y = (-offsetY) + (distanceFromBase - yDelta);
				}
				else if(skewX == 0 && skewY != 0)
				{
					float skewRadians = skewY * Mathf.Deg2Rad;
					float distanceFromBase = ((spriteDef.positions[i].x - offsetX) * _scale.x);
					float xDelta =  distanceFromBase - (Mathf.Cos(skewRadians) * distanceFromBase);
					float yDelta = Mathf.Sin(skewRadians) * distanceFromBase;               
					positions[i].x = (offsetX) + (distanceFromBase - xDelta);
					positions[i].y = (spriteDef.positions[i].y * _scale.y) + yDelta;
				}
				else
				{
	            	positions[i].x = spriteDef.positions[i].x * _scale.x;
		            positions[i].y = spriteDef.positions[i].y * _scale.y;
				}
            	positions[i].z = spriteDef.positions[i].z * _scale.z;
			}
			else
			{
            	// A skewProgress of 0 gives the current layout and 1 gives the target; 0.5 with x
            	// values of 2 and 4 gives 3.
            	positions[i].x = currentSkewPositions[i].x + ((targetSkewPositions[i].x - currentSkewPositions[i].x) * skewProgress);
		        positions[i].y = currentSkewPositions[i].y + ((targetSkewPositions[i].y - currentSkewPositions[i].y) * skewProgress);
				positions[i].z = spriteDef.positions[i].z * _scale.z;
			}
        }

        // Normals and tangents are copied unchanged from the definition, since only x and y are
        // altered.
        if (normals.Length > 0)
        {
            for (int i = 0; i < numVertices; ++i)
            {
                normals[i] = spriteDef.normals[i];
            }
        }
        if (tangents.Length > 0)
        {
            for (int i = 0; i < numVertices; ++i)
            {
                tangents[i] = spriteDef.tangents[i];
            }
        }
	}

	/// <summary>
	/// Call this after changing skewProgress or the skew fields so the mesh is refreshed.
	/// </summary>
	public void RebuildMesh()
	{
		UpdateVertices();
	}
}
