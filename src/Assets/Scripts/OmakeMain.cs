/*
 * Entry point of the bonus scene. It reads which bonus to show from ConfigManager's "OmakeMode",
 * activates only that `OmakeController`, calls its `Show` and fades the black mask away.
 * Controllers call back into `FadeIn`, `FadeOut` and `OnButton`: button 0 fades out and loads the
 * Title scene, and any other number goes to the active controller's `OnEvent`. Both fades wait
 * `_startDelay` seconds before tweening the mask colour with DOTween.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace ALDAREX
{


/// <summary>オマケ操作クラス</summary>
    public class OmakeMain : MonoBehaviour
    {
        /// <summary>制御クラス定義</summary>
        [SerializeField, Tooltip("各オマケ制御用クラス")]
        private List<OmakeController> _controller = new List<OmakeController>();

        /// <summary>シーン番号</summary>
        [SerializeField, Tooltip("シーン番号初期値")]
        private int _sceneID;

        /// <summary>開始ホールドタイム</summary>
        [SerializeField,Tooltip("開始ディレイ(秒)")]
        private float _startDelay = 0.1f;

        /// <summary>フェード処理用</summary>
        [SerializeField, Tooltip("フェード処理用マスクObject")]
        private Image maskImage;

        //開始時の処理
        private void Start()
        {
            //動作状態をよぶ
            _sceneID = ConfigManager.GetInstance().GetParam("OmakeMode", _sceneID);
            // The serialized `_sceneID` is the default when no value is saved.
            SetupScene(_sceneID);
            ELSoundManager.GetInstance().StopAll();
        }

        //更新
        private void Update()
        {
        }

        /// <summary>
        /// シーンの動作設定
        /// </summary>
        /// <param name="sceneID"></param>
        private void SetupScene(int sceneID) {
            // An id past the list or a missing controller shows nothing and skips the fade.
            if (sceneID >= _controller.Count || _controller[sceneID] == null) {
                return;
            }
            for (var i = 0; i < _controller.Count; i++) {
                //先に表示オンにしないとEnableでダメ
                if (_controller[i] != null) {
                    if (i == sceneID) {
                        _controller[i].gameObject.SetActive(true);
                    } else {
                        _controller[i].gameObject.SetActive(false);
                    }
                }
            }
            // Called after activation so `Show` can find the skeleton.
            _controller[sceneID].Show();

            //フェードイン
            FadeIn(1f, () => { });
        }

        /// <summary>
        /// 暗転解除
        /// </summary>
        /// <param name="duration"></param>
        /// <param name="act"></param>
        public void FadeIn(float duration, UnityEngine.Events.UnityAction act)
        {
            // Without a mask, the callback runs at once.
            if (maskImage == null)
            {
                act?.Invoke();
                return;
            }
            //再生
            maskImage.gameObject.SetActive(true);
            // Starts fully black and tweens to clear, then deactivates the mask so it no longer
            // covers the screen.
            maskImage.color = Color.black;
            DG.Tweening.Sequence sequence = DOTween.Sequence();
            sequence.AppendInterval(_startDelay);
            sequence.Append(maskImage.DOColor(Color.clear, duration)).OnComplete(() =>
            {
                //再生完了
                maskImage.gameObject.SetActive(false);
                act?.Invoke();
            });
            sequence.Play();
        }


        /// <summary>
        /// 暗転開始
        /// </summary>
        /// <param name="duration"></param>
        /// <param name="act"></param>
        public void FadeOut(float duration, UnityEngine.Events.UnityAction act)
        {
            if (maskImage == null)
            {
                act?.Invoke();
                return;
            }
            //再生
            maskImage.gameObject.SetActive(true);
            // Ends black with the mask still active; a later `FadeIn` hides it.
            maskImage.color = Color.clear;
            DG.Tweening.Sequence sequence = DOTween.Sequence();
            sequence.AppendInterval(_startDelay);
            sequence.Append(maskImage.DOColor(Color.black, duration)).OnComplete(() =>
            {
                //再生完了
                act?.Invoke();
            });
            sequence.Play();
        }

        /// <summary>ボタン</summary>
        public void OnButton(int num)
        {
            //タイトルへ戻る
            if (num == 0)
            {
                // Returns before forwarding, so number 0 never reaches a controller.
                FadeOut(1, () =>
                {
                    ELSoundManager.GetInstance()?.ClearTempCaches();
                    //シーン遷移
                    SceneManager.LoadScene("Title");

                });
                return;
            }
            //オマケ
            if (_sceneID < _controller.Count) {
                // Only the controller chosen at start receives events.
                _controller[_sceneID]?.OnEvent(num);
            }
        }
    }

}
