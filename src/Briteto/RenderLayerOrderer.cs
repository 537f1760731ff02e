/*
 * Sets the draw order of a group of SpriteRenderers, and optionally SkinnedMeshRenderers, from
 * this object's world y, so objects lower on screen draw in front. Awake caches the transform and
 * the world y of the top screen edge. The owner calls NewUpdate, which recomputes the order only
 * after the object has moved at least 0.01 vertically since the last recompute. Setting
 * SortingOrder writes a given value directly, and setting PositionOffset forces the next NewUpdate
 * to recompute.
 */
using UnityEngine;

namespace Briteto
{
	public class RenderLayerOrderer : MonoBehaviour
	{
		public float PositionOffset {
			get { return m_positionOffset; }
			// Resetting lastY to -50 makes the next NewUpdate see a large vertical change and
			// recompute with the new offset.
			set { m_positionOffset = value; lastY = -50f;}
		}

		public int SortingOrder {
			get {
				return m_sortingOrder;
			}
			set {
				SetSpriteSortingOrder(value);
			}
		}

		public bool m_getSpriteRenderersOnAwake = false;
		public float m_positionOffset = 0f;

		public SpriteRenderer[] Sprites {
			set { 
				// Null or empty arrays are ignored, so an earlier assignment is kept; a valid
				// array re-enables the component.
				if ((value != null) && (value.Length > 0)){
						m_sprites = value;
						enabled = true;
				}
			}
		}

		public SkinnedMeshRenderer[] SkinnedMeshRenderers {
			set { 
				if ((value != null) && (value.Length > 0)){
					m_skinnedMeshRenderers = value;
					enabled = true;
				}
			}
		}

		private float lastY = -50f;
		private SpriteRenderer[] m_sprites;
		private SkinnedMeshRenderer[] m_skinnedMeshRenderers;
		private Transform m_myTransform;
		private int m_sortingOrder = 0;
		
		private static int yPosMultiplier = 150;
		private float worldBottomYPos;

		public void Awake() {
			m_myTransform = transform;
			// Screen y equal to Screen.height is the top edge of the screen, so this is the world
			// y of that edge.
			worldBottomYPos = Camera.main.ScreenToWorldPoint(new Vector3(0, Screen.height, 0)).y;
			
			if (m_getSpriteRenderersOnAwake) {
				m_sprites = m_myTransform.GetAll<SpriteRenderer>();
			}
		}

		public void NewUpdate()
		{
			if (m_myTransform == null)
			{
				// Covers NewUpdate being called before Unity has run Awake on this component.
				Awake();
			}

			float y = m_myTransform.position.y;
			if (Mathf.Abs(y - lastY) >= 0.01f)
			{
				UpdateSpritesOrderInLayer();
			}
		}

		private void UpdateSpritesOrderInLayer()
		{
			if ((m_sprites == null) || (m_sprites.Length <= 0))
			{
				m_sprites = null;
				return;
			}

			// The order rises as y falls. With worldBottomYPos 5 and offset 0, y = 1 gives
			// floor(-6 × 150) = -900 and y = 0.5 gives -825, so the lower object draws on top.
			int newSortingOrder = Mathf.FloorToInt((-(m_myTransform.position.y + m_positionOffset) - worldBottomYPos) * yPosMultiplier);
			m_sortingOrder = newSortingOrder;
			// Recording the y here is what lets NewUpdate skip recomputes until the object moves
			// again.
			lastY = m_myTransform.position.y;

			foreach (var spriteRenderer in m_sprites) 
			{
				spriteRenderer.sortingOrder = newSortingOrder;
			}

			// Skinned mesh renderers are reached only when sprites exist, because of the early
			// return above.
			if ((m_skinnedMeshRenderers == null) || (m_skinnedMeshRenderers.Length <= 0))
			{
				m_skinnedMeshRenderers = null;
				return;
			}

			foreach (var skinnedMeshRenderer in m_skinnedMeshRenderers)
			{
				skinnedMeshRenderer.sortingOrder = newSortingOrder;
			}
		}

		private void SetSpriteSortingOrder(int newSortingOrder) {
			// kill off early if there's nothing else to do
			if ((m_sprites == null) || (m_sprites.Length <= 0))
			{
				enabled = false;
				return;
			}

			foreach (var spriteRenderer in m_sprites) 
			{
				spriteRenderer.sortingOrder = newSortingOrder;
			}

			m_sortingOrder = newSortingOrder;
			// Storing the current y keeps NewUpdate from overwriting this manual order until the
			// object moves by 0.01 or more.
			lastY = m_myTransform.position.y;

			// handle the skinned mesh renderers too
			if ((m_skinnedMeshRenderers == null) || (m_skinnedMeshRenderers.Length <= 0))
			{
				return;
			}

			foreach (var skinnedMeshRenderer in m_skinnedMeshRenderers)
			{
				skinnedMeshRenderer.sortingOrder = newSortingOrder;
			}
		}
	}
}
