/*
 * Fires the player's shots and takes its hits. While canShot is set, a fresh Space press fires a
 * bullet, and a fresh X press fires a super bullet, but only while superShotFlag is false. A
 * collider tagged EnemyBullet costs 10 health through the manager, and Drop lets the body fall.
 */
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    [SerializeField] GameObject bullet;
    [SerializeField] GameObject superBullet;
    [SerializeField] SEManeger seManeger;
    [SerializeField] NewGameManager newGameManager;
    public bool canShot;
    public bool superShotFlag;  //ひっさつわざをうったらtrue(1かいのせんとうで1かいだけ)

    //フレームごとの処理
    void Update()
    {
        if (canShot && Input.GetKeyDown(KeyCode.Space))
        {
            Shot(bullet);
        }

        if (canShot && !superShotFlag && Input.GetKeyDown(KeyCode.X))
        {
            Shot(superBullet);
            superShotFlag = true;
        }
    }

    void Shot(GameObject prefab)
    {
        /*ローカル座標の前方向に、弾の雛形を生成してrigidbodyに力を加えて飛ばす。
          */
        GameObject instance = Instantiate(prefab);
        // With mass 1 and the stub host's 0.02 s step, this force gives the bullet a speed of 20.
        Vector3 v = this.gameObject.transform.forward * 1000.0f;
        instance.GetComponent<Rigidbody>().AddForce(v);
        instance.transform.position = this.transform.position + new Vector3(0, 1, 0);
        seManeger.ShotP();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "EnemyBullet")
        {
            newGameManager.DamageP(10.0f);
        }
    }

    public void Drop()//やられたときに落下していくようにする
    {
        GetComponent<Rigidbody>().useGravity = true;
        GetComponent<CapsuleCollider>().isTrigger = true;
    }
}
