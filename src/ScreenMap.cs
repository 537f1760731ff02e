using UnityEngine;
using Briteto;

/// <summary>
/// The campaign map: its nodes, one uiBattleButton per battle, indexed by the battle's id. Each
/// node is given its battle from BattleManager (again whenever BattleManager has read the sheet
/// anew), and the nodes are redrawn once the player's data is loaded and whenever RefreshNodes is
/// called. Shown, it moves the map camera to the player's furthest node.
/// </summary>
public class ScreenMap : GameScreen
{
	public static ScreenMap Instance { get; private set; }

	public uiBattleButton[] m_nodes = null; // node i shows the battle with id i

	private Battle[] m_boundBattles = null;
	private bool m_dataShown = false;

	protected override void Awake()
	{
		base.Awake();
		Instance = this;
		BindNodes();
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		if( m_dataShown )
		{
			MoveToFurthestNode();
		}
	}

	private void Update()
	{
		if( m_dataShown == false && User.Instance.Loggedin )
		{
			m_dataShown = true;
			RefreshNodes();
			MoveToFurthestNode();
		}
	}

	// The map camera (PanZoom) goes to the player's furthest node whenever the map is shown.
	private void MoveToFurthestNode()
	{
		uiBattleButton node = GetNode( User.Instance.GetFurthestNodeId() );
		if( node != null )
		{
			EventMapMove move = new EventMapMove();
			move.m_target = node.transform;
			m_eventManager.AddEvent( move.AsEvent );
		}
	}

	private void OnDestroy()
	{
		Instance = null;
	}

	/// <summary>
	/// The node of the battle with this id; null when the map has none.
	/// </summary>
	public uiBattleButton GetNode( int id )
	{
		BindNodes();
		if( id < 0 || id >= m_nodes.Length )
		{
			return null;
		}
		return m_nodes[id];
	}

	public void RefreshNodes()
	{
		BindNodes();
		for( int i = 0; i < m_nodes.Length; i++ )
		{
			m_nodes[i].Refresh();
		}
	}

	private void BindNodes()
	{
		BattleManager battleManager = BattleManager.Instance;
		if( battleManager == null || battleManager.battles == null || battleManager.battles == m_boundBattles )
		{
			return;
		}

		m_boundBattles = battleManager.battles;
		for( int i = 0; i < m_nodes.Length; i++ )
		{
			if( i < battleManager.battleLookup.Length )
			{
				m_nodes[i].m_battle = battleManager.battles[battleManager.battleLookup[i]];
			}
		}
	}
}
