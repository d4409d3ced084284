/*
 * Moves a pendulum body about the world origin in the XY plane in the same way as EnemyController.
 * Here only the swing runs, with FixedUpdate applying the balance force each physics step until
 * Drop sets endFlag. Start places the body at theta and radius L and turns the angle limits into
 * radians. ReStart resets theta and canMove, then reruns Start so the body is put back at that
 * angle. Unlike EnemyController, Force does not tilt the transform, and Drop plays the scream
 * sound itself.
 */
using UnityEngine;

public class huulinController : MonoBehaviour
{
    Rigidbody rigidbody;
    float mass;
    bool overMaxAngle;
    float _maxAngle;
    float _minAngle;
    [SerializeField] GameObject bullet;
    public bool canShot;
    float cooldown;
    float windForce;
    [SerializeField] SEManeger seManeger;
    [SerializeField] NewGameManager newGameManager;
    bool endFlag;

    [SerializeField] float L = 8.0f;                  //自分が原点からどれだけ離れているか
    public float speed = 1.0f;
    float gravity;                                    //重力加速度の大きさ

    float theta = Mathf.PI / 9.0f;　//Rigidbodyが原点から見てどのくらいの角度ずれているのか 初期値20°
    [SerializeField] float maxAngle = 40.0f, minAngle = 3.0f;     //角度の最大値、最小値を指定
    public bool canMove = true;　　//回転運動するのを止めたいときはfalse

    // Start is called before the first frame update
    void Start()
    {
        rigidbody = GetComponent<Rigidbody>();

        mass = rigidbody.mass; //重さを変数massにコピー
        // Four times world gravity, so the swing force exceeds the body's plain weight.
        gravity = Physics.gravity.magnitude * 4.0f;

        /*rigidbodyの位置を、(半径L, 角度20°)の代わりに、直交座標(x, y)で得る。
          */
        rigidbody.position = new Vector3(Mathf.Sin(theta), -Mathf.Cos(theta), 0.0f) * L + new Vector3(0, 0, 5.0f); //デカルト座標系に変換して、原点からの座標に変更

        // With the defaults, 40° is about 0.698 rad and 3° about 0.052 rad.
        _maxAngle = maxAngle * Mathf.PI / 180.0f;
        _minAngle = minAngle * Mathf.PI / 180.0f;

        cooldown = 1.0f / speed;

        windForce = speed * 10.0f;
    }

    public void ReStart()
    {
        theta = Mathf.PI / 9.0f;
        canMove = true;
        // Rerunning Start also fetches the Rigidbody again, puts the body back at radius L and
        // 20°, and resets cooldown to 1/speed.
        Start();
    }

    //フレームごとの処理

    void Update()
    {
    }

    //物理演算
    void FixedUpdate()
    {
        if (!endFlag)
        {
            Force();
        }
    }

    void Force()
    {
        if (rigidbody != null && canMove) //Rigidbodyのインスタンスがあり、回転運動するようになっていたら以下の処理を行う
        {
            Vector3 r = rigidbody.position;

            r.z = 0;        //3次元で計算すると変な方に力がかかるため、z座標を0と見ることで、2次元の平面で計算するようにしている

            // Angle from straight down. A body at (sin 20°, −cos 20°)·L gives 0.349 rad.
            theta = Mathf.Atan2(r.x, -r.y);
            
            /*Rigidbodyが最大角度より大きく振れた時と、小さく振れて振り子が極大点(原点から見て最も傾いている点)を通ったときに、
              速度を下げて、すぐ元の方向に進まないようにする*/
            if (!overMaxAngle && Mathf.Abs(theta) > _maxAngle)
            {
                // Raised past maxAngle. The velocity is cut by 20% only when the swing comes back
                // within minAngle of the bottom.
                overMaxAngle = true;
            }
            else if (overMaxAngle && Mathf.Abs(theta) < _minAngle)
            {
                rigidbody.velocity *= 0.8f;
                overMaxAngle = false;
            }
            
            // The force is m·g·(v/cosθ − ŷ)·speed. At θ = 0 the terms cancel, at 60° the pull
            // toward the origin doubles, and it grows without bound as |θ| nears 90°.
            Vector3 v = new Vector3(-r.x, -r.y, 0.0f).normalized; //cosθを割り算する部分の方向ベクトルv。cosθを割っているために全体の力がかさ増しされるのを抑える

            /*Rigidbodyがつり合いの位置にあるときに、つり合いの位置が変動しない状態になる力を与える
             */
            rigidbody.AddForce(mass * gravity * ((1.0f / Mathf.Cos(theta) * v + new Vector3(0, -1.0f, 0))) * speed );
        }
    }

    void Move()
    {
        Vector3 r = rigidbody.position;
        L -= Random.Range(-0.1f, 0.1f) * speed;

        if (Mathf.Abs(L) <= 4.5)
        {
            L = 4.5f;
        }
        else if (L >= 11.5)
        {
            L = 11.5f;
        }

        rigidbody.position = r.normalized * L;
    }

    void Shot()
    {
        if (canShot && bullet != null && cooldown < 0)
        {
            /*ローカル座標の後ろ方向に、弾の雛形を生成してrigidbodyに反対方向の力を加えて
              自分のいる方向に僅かに打ち上げてから飛ばす。
              */
            GameObject instance = Instantiate(bullet);
            Vector3 v = this.gameObject.transform.forward * 1000.0f * -1;
            instance.GetComponent<Rigidbody>().AddForce(v);
            instance.transform.position = this.transform.position + new Vector3(0, 1, 0);
            cooldown = Random.Range((3.0f / speed), (3.0f / speed) + 1.0f);
            seManeger.ShotP();
            newGameManager.ShotE();
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (newGameManager != null)
        {
            // A PlayerBullet deals 10. A SuperBullet passes 0, which the manager maps to a
            // mode-dependent amount.
            if (other.tag == "PlayerBullet")
            {
                newGameManager.DamegeE(10.0f);
            }
            else if (other.tag == "SuperBullet")
            {
                newGameManager.DamegeE(0);
            }
        }
        // Plays on every trigger entry, whatever the tag.
        seManeger.DamageE();
    }

    public void Drop()//やられたときに落下していくようにする
    {
        // Gravity takes over, the collider becomes a trigger, and endFlag stops the swing force.
        GetComponent<Rigidbody>().useGravity = true;
        GetComponent<CapsuleCollider>().isTrigger = true;
        StartCoroutine(seManeger.HimeiE());
        endFlag = true;
    }
}
