/*
 * Slides a plate between its start and start plus m_changeVector. It moves toward the end while
 * the connected tile is occupied, and back at four times the speed when it is not.
 */
using UnityEngine;
using Assets.Scripts.Tiles;

public class PressurePlate : MonoBehaviour
{
    public Tile m_connectedTile;

    public Vector3 m_changeVector;
    public float m_moveSpeed;

    Vector3 m_startPos;
    Vector3 m_endPos;

    void Start()
    {
        m_startPos = transform.position;
        m_endPos = transform.position + m_changeVector;

        // Without an assigned tile, the first Tile collider within 1 unit is used; if there is
        // none, the plate never moves.
        if (m_connectedTile == null)
        {
            m_connectedTile = GetTile();
        }
    }

    void Update()
    {
        if (m_connectedTile == null)
        {
            return;
        }      

        Move();
    }

    void Move()
    {
        transform.position = Vector3.MoveTowards(transform.position, m_connectedTile.IsOccupied ? m_endPos : m_startPos, Time.deltaTime * (m_connectedTile.IsOccupied ? m_moveSpeed : m_moveSpeed * 4f));
    }

    Tile GetTile()
    {
        Collider[] cols = Physics.OverlapSphere(transform.position, 1f, Tile.TileMask);

        if(cols != null && cols.Length > 0)
        {
            return cols[0].GetComponent<Tile>();
        }

        return null;
    }
}
