/*
 * Drives the sorting order of tk2d sprites from this object's world y, through each sprite's
 * Renderer. It uses the same formula as the SpriteRenderer version, but Unity's Update runs it
 * every frame. It recomputes only after a vertical move of at least 0.01. It disables itself when
 * it has no sprites, and assigning the Sprites property turns it back on.
 */
using UnityEngine;

namespace Briteto
{
	public class RenderLayerOrdererTK2D : MonoBehaviour
	{
		public float PositionOffset {
			get { return m_positionOffset; }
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
		
		public tk2dBaseSprite[] Sprites {
			set { 
				if ((value != null) && (value.Length > 0)){
					m_sprites = value;
					enabled = true;
				}
			}
		}

		private float lastY = -50f;
		private tk2dBaseSprite[] m_sprites;
		private Transform m_myTransform;
		private int m_sortingOrder = 0;
		
		private static int yPosMultiplier = 150;
		private float worldBottomYPos;
		
		public void Awake() {
			m_myTransform = transform;
			worldBottomYPos = Camera.main.ScreenToWorldPoint(new Vector3(0, Screen.height, 0)).y;
			
			if (m_getSpriteRenderersOnAwake) {
				m_sprites = m_myTransform.GetAll<tk2dBaseSprite>();
			}
		}

		private void Update()
		{
			float y = m_myTransform.position.y;
			if (Mathf.Abs(y - lastY) >= 0.01f)
			{
				UpdateSpritesOrderInLayer();
				// lastY is updated only after a recompute, so slow drift still triggers an update
				// once it adds up to 0.01.
				lastY = y;
			}
		}

		private void UpdateSpritesOrderInLayer()
		{
			if ((m_sprites == null) || (m_sprites.Length <= 0))
			{
				m_sprites = null;
				// Disabling stops Update from running until a non-empty Sprites assignment
				// re-enables the component.
				enabled = false;
				return;
			}
			
			int newSortingOrder = Mathf.FloorToInt((-(m_myTransform.position.y + m_positionOffset) - worldBottomYPos) * yPosMultiplier);
			foreach (var sprite in m_sprites) 
			{
				// The order goes on the Renderer attached to each tk2d sprite, and the Renderer is
				// looked up again on every pass.
				sprite.GetComponent<Renderer>().sortingOrder = newSortingOrder;
			}
			m_sortingOrder = newSortingOrder;
		}
		
		private void SetSpriteSortingOrder(int newSortingOrder) {
			// kill off early if there's nothing else to do
			if ((m_sprites == null) || (m_sprites.Length <= 0))
			{
				enabled = false;
				return;
			}
			
			foreach (var sprite in m_sprites) 
			{
				sprite.GetComponent<Renderer>().sortingOrder = newSortingOrder;
			}
			m_sortingOrder = newSortingOrder;
			lastY = m_myTransform.position.y;
		}
	}
}
