/*
 * Shows one rectangle of a texture atlas on a four-vertex quad by writing its UVs from corner and
 * size. This happens on Awake and each time Corner is assigned. GetPixel reads the atlas colour at
 * a normalized position inside that same rectangle.
 */
using UnityEngine;

/// <summary>
/// Gestion de la map propre a l'atlas.
/// </summary>
public class AtlasUV : MonoBehaviour
{
	public Vector2 corner = new Vector2(0,0);// Coordonnees dans l'atlas
	/// <summary>
	/// Gets or sets the corner.
	/// </summary>
	/// <value>The corner.</value>
	public Vector2 Corner {
		set {
			corner = value;
			// Assigning through the property rewrites the UVs at once. Writing the public corner
			// field does not.
			setUV();
		}
	}
	public Vector2 size = new Vector2(1,1);	// Taille d'un objet dans l'atlas

	/// <summary>
	/// Init.
	/// </summary>
	void Awake()
	{
		setUV();
	}

	/// <summary>
	/// Lis la texture du materiau du gameObject, fait le calcul d'UV et les applique a la texture
	/// </summary>
	void setUV()
	{
		MeshFilter lMeshFilter = gameObject.GetComponent<MeshFilter>();
		
		float tleft  = corner.x;                  // Position en U
		float ttop   = corner.y;                  // Position en V
		float tright = tleft + size.x;            // tleft + length buffer in U
		float tbottom= ttop  + size.y;			  // ttop + height buffer in V
		
		// UVs are matched to vertices by index, so the mesh needs exactly four vertices in this
		// left-top, right-bottom, right-top, left-bottom order.
		Vector2[] lUV = new Vector2[4];

		lUV[0] = new Vector2(tleft,ttop);   // left,top
		lUV[1] = new Vector2(tright,tbottom);   // right,bottom
		lUV[2] = new Vector2(tright,ttop);      // right,top
		lUV[3] = new Vector2(tleft,tbottom);    // left,bottom
		// MeshFilter.mesh gives this object its own mesh instance, so other objects sharing the
		// mesh keep their UVs.
		lMeshFilter.mesh.uv = lUV;		
	}

	/// <summary>
	/// Gets the pixel.
	/// </summary>
	/// <returns>The pixel.</returns>
	/// <param name="x">The x coordinate.</param>
	/// <param name="y">The y coordinate.</param>
	public Color GetPixel(float x, float y)
	{
		// texture de l'atlas
		MeshRenderer lMeshRenderer = gameObject.GetComponent<MeshRenderer>();
		Texture2D lAtlasTexture = lMeshRenderer.material.mainTexture as Texture2D;

		// coordonnee dans l'atlas
		int lXUVCoord = (int)((corner.x + x*size.x) * lAtlasTexture.width);
		int lYUVCoord = (int)((corner.y + y*size.y) * lAtlasTexture.height);

		// Return pixel
		return lAtlasTexture.GetPixel(lXUVCoord, lYUVCoord);
	}
}
