/*
 * A range x of zero hides the particle object. Otherwise it shows the object and sets the shape
 * box to (x, z, 0).
 */
using UnityEngine;

public class DuelUsetarget : MonoBehaviour {
	public GameObject	m_Particle;

	void  Start() {
	}

	void  Update() {
	}

	public void  SetRange(float x, float z) {
		ParticleSystem		ps = m_Particle.GetComponent<ParticleSystem>();
		if ( x == 0.0f ) {
			m_Particle.SetActive(false);
		}
		else {
			m_Particle.SetActive(true);
			Vector3		vec;
			vec.x = x;
			vec.y = z;
			vec.z = 0.0f;
			var	shape = ps.shape;
			shape.box = vec;
		}
		return ;
	}
}
