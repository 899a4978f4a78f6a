namespace MideRia.Translate
{
    /// <summary>
    /// 存放 WebView 要執行的網站內容
    /// </summary>
    static class WebViewScripts
    {
        /// <summary>
        /// Google 翻譯網站要執行的內容
        /// </summary>
        public const string GoogleScript = @"
var dodo = true;
var waittimer = setInterval(function() {
    // 確保head載入完成
    if(document.getElementsByTagName('head').length>0 && dodo){
                    dodo = false; //確保只進一次
//hide用
                    document.head.insertAdjacentHTML('beforeend', '<style>.tohide{display:none}</style>');
//有時高度會壞
                    document.head.insertAdjacentHTML('beforeend', '<style>.adjustheight{height:auto}</style>');
                    clearInterval(waittimer);
    } // if 結尾
},1);

                    const Callback = chrome.webview.hostObjects.WebViewCallback;
                    var isGetResult = false;
                    var count = 0;
                    document.scrollingElement.scrollTop=0;
                    document.scrollingElement.scrollLeft=0;    
                    var timeoutID = setInterval(function() {
// adjust height
                        if(document.getElementsByClassName('frame').length>0){
                            document.getElementsByClassName('frame')[0].setAttribute('class','adjustheight');
                        }
//google 可能出現兩種頁面
//跳出框
                        if(document.getElementsByClassName('notification-area').length>0){
                            document.getElementsByClassName('notification-area')[0].setAttribute('class','tohide');
                        }
//額頭
                        if(document.getElementsByClassName('pGxpHc').length>0){
                            document.getElementsByClassName('pGxpHc')[0].setAttribute('class','tohide');
                        }
                        if(document.getElementsByClassName('gb_Vd').length>0){
                            document.getElementsByClassName('gb_Vd')[0].setAttribute('class','tohide');
                        }
// 結果大框框的上半部
                        if(document.getElementsByClassName('rm1UF dHeVVb UnxENd').length>0){
                            document.getElementsByClassName('rm1UF dHeVVb UnxENd')[0].setAttribute('class','tohide');
                        }
                        if(document.getElementsByClassName('aCQag').length>0){
                            document.getElementsByClassName('aCQag')[0].setAttribute('class','tohide');
                        }
                        if(document.getElementsByClassName('hgbeOc').length>0){
                            document.getElementsByClassName('hgbeOc')[0].setAttribute('class','tohide');
                        }
// 結果大框框，有底部翻譯再刪
                        if(document.getElementsByClassName('ccvoYb').length>0 && document.getElementsByClassName('jTj8gd').length>0){
                            //document.getElementsByClassName('ccvoYb')[0].setAttribute('class','tohide');
                            if(!isGetResult && document.getElementsByClassName('kgnlhe').length>0){
                                Callback.SendMessage(document.getElementsByClassName('kgnlhe')[0].innerText, 'Google',count);
                                isGetResult = true;
                            }
                        }
                        //if(document.getElementsByClassName('tlid-source-target').length>0 && document.getElementsByClassName('gt-cd-c').length>1){
                            //if(document.getElementsByClassName('gt-cd-c')[1].childElementCount >0)
                                //document.getElementsByClassName('tlid-source-target')[0].setAttribute('class','tohide');
                        //}
//'提供意見'字串
                        if(document.getElementsByClassName('a88hkc').length>0){
                            document.getElementsByClassName('a88hkc')[0].setAttribute('class','tohide');
                        }
//底部
                        if(document.getElementsByClassName('VlPnLc').length>0){
                            document.getElementsByClassName('VlPnLc')[0].setAttribute('class','tohide');
                        }
//上方空白
                        if(document.getElementsByClassName('VjFXz').length>0){
                            document.getElementsByClassName('VjFXz')[0].setAttribute('class','tohide');
                        }
// find result
                        if(!isGetResult && document.getElementsByClassName('VIiyi').length>0){
                            Callback.SendMessage(document.getElementsByClassName('VIiyi')[0].innerText, 'Google',count);
                            isGetResult = true;
                        }
                        if(!isGetResult && document.getElementsByClassName('tlid-translation').length>0){
                            Callback.SendMessage(document.getElementsByClassName('tlid-translation')[0].innerText, 'Google',count);
                            isGetResult = true;
                        }
                        count++;
                        if(count>3000){
                            clearInterval(timeoutID);
                        }
		            }, 1);";



        /// <summary>
        /// Yahoo 翻譯網站要執行的內容
        /// </summary>
        public const string YahooScript = @"
var dodo = true;
var waittimer = setInterval(function() {
    // 確保head載入完成
    if(document.getElementsByTagName('head').length>0 && dodo){
                    dodo = false; //確保只進一次
                    document.head.insertAdjacentHTML('beforeend', '<style>.tohide{display:none}</style>');
                    document.head.insertAdjacentHTML('beforeend', '<style>.tocutmargin{margin:0}</style>');
                    clearInterval(waittimer);
    } // if 結尾
},1);
                    const Callback = chrome.webview.hostObjects.WebViewCallback;
                    var isGetResult = false;
                    var count = 0;   
                    document.scrollingElement.scrollTop=0;
                    document.scrollingElement.scrollLeft=0;     
                    var timeoutID = setInterval(function() {
                        if(document.getElementById('sticky-hd')){
                            document.getElementById('sticky-hd').setAttribute('class','tohide');
                        }
                        if(document.getElementById('ys')){
                            document.getElementById('ys').setAttribute('class','tohide');
                        }
                        if(document.getElementById('sidebar')){
                            document.getElementById('sidebar').setAttribute('class','tohide');
                        }
                        if(document.getElementById('right')){
                            document.getElementById('right').setAttribute('class','tohide');
                        }
                        if(document.getElementsByClassName('bdc').length>0){
                            document.getElementsByClassName('bdc')[0].setAttribute('class','tohide');
                        }
                        if(document.getElementsByClassName('dd cardDesign sys_dict_k_plus').length>0){
                            document.getElementsByClassName('dd cardDesign sys_dict_k_plus')[0].setAttribute('class','tohide');
                        }
                        if(document.getElementsByClassName('dd cardDesign sys_dict_native_ads').length>0){
                            document.getElementsByClassName('dd cardDesign sys_dict_native_ads')[0].setAttribute('class','tohide');
                        }
                        if(document.getElementsByClassName('compText mt-15 mb-15').length>0){
                            document.getElementsByClassName('compText mt-15 mb-15')[0].setAttribute('class','tohide');
                        }
                        if(document.getElementsByClassName('compTextList').length>0){
                            document.getElementsByClassName('compTextList')[0].setAttribute('class','tohide');
                        }
                        if(document.getElementById('results')){
                            document.getElementById('results').setAttribute('class','tocutmargin');
                            document.getElementById('results').removeAttribute('id','results');
                        }
                        if(!isGetResult && document.getElementsByClassName('fz-16 fl-l dictionaryExplanation').length>0){
                            Callback.SendMessage(document.getElementsByClassName('fz-16 fl-l dictionaryExplanation')[0].innerText,'Yahoo',count);
                            isGetResult = true;
                        }
                        if(!isGetResult && document.getElementsByClassName('w-100p fz-16 va-mid ta-c').length>0){
                            Callback.SendMessage('','Yahoo',count);
                            isGetResult = true;
                        }
                        count++;
                        if(count>3000){
                            clearInterval(timeoutID);
                        }
		            }, 1);";


        /// <summary>
        /// 百度翻譯網站要執行的內容，中文版 (zh-CN, zh-TW)，因為 reader 模式有分開，所以不能只抽molde在一個script內
        /// </summary>
        public const string BaiduScriptSC = @"
                        $(function() {
	                        var clearAd = {
		                        clear: function() {
			                        var ad_id_name = [
				                        'sideAdContainer',
                                        'side-nav',
                                        'transOtherRight',
                                        'app-read'
			                        ];
			                        var ad_css_name = [
				                        'header',
                                        'trans-operation-wrapper',
                                        'dictionary-explain-video',
                                        'translate-left',
                                        'spread-wrap',
                                        'output-hd',
                                        'divide-wrap',
                                        'footer.cleafix'
			                        ];
                                    var container_css_name = [
				                        'container',
                                        'main-outer',
                                        'main-inner'
			                        ];
			                        for (var i = 0; i < ad_id_name.length; i++) {
				                        $('#' + ad_id_name[i]).hide();
			                        }
			                        for (var i = 0; i < ad_css_name.length; i++) {
				                        $('.' + ad_css_name[i]).hide();
			                        }
                                    for (var i = 0; i < container_css_name.length; i++) {
				                        $('.' + container_css_name[i]).css('width','min-content');
			                        }
		                        },
		                        init: function() {
                                    this.clear();
                                    $('.trans-other-wrap-left-part').css('width','100%');
                                    $('.inner').css('margin','0');
                                    $('.inner').css('padding','0');
                                    $('.extra-wrap').hide();
                                    $('.trans-right').css('float','left');
                                    if(document.getElementsByClassName('translate-main clearfix').length>0){
                                        if(document.getElementsByClassName('translate-main clearfix')[0].getElementsByClassName('trans-left').length>0){
                                            document.getElementsByClassName('translate-main clearfix')[0].getElementsByClassName('trans-left')[0].remove();
                                        }
                                    }
                                    if(document.getElementsByClassName('simple-dict simple-dict-f').length>0){
                                        $('.translate-main').hide();
                                    }
                                    if(!isGetResult && document.getElementsByClassName('ordinary-output target-output clearfix').length>0){
                                        Callback.SendMessage(document.getElementsByClassName('ordinary-output target-output clearfix')[0].innerText, 'Baidu',count);
                                        isGetResult = true;
                                    }
                                    $('.output-mod.ordinary-wrap').removeClass('ordinary-wrap');
                                    window.addEventListener('resize',function(e) {
                                        $('.extra-wrap').hide();
                                    });
                                }
	                        }
                            var count = 0;
                            const Callback = chrome.webview.hostObjects.WebViewCallback;
                            var isGetResult = false;
                            document.scrollingElement.scrollTop=0;
                            document.scrollingElement.scrollLeft=0;
                            clearAd.init();
                            var timeoutID = setInterval(function() {
			                    clearAd.init();
                                count++;
                                if(count>3000){
                                    clearInterval(timeoutID);
                                }
		                    }, 10);
                        })";


        /// <summary>
        /// 百度翻譯網站要執行的內容，除 zh-CN, zh-TW
        /// </summary>
        public const string BaiduScriptOther = @"
                        $(function() {
	                        var clearAd = {
		                        clear: function() {
			                        var ad_id_name = [
				                        'sideAdContainer',
                                        'side-nav',
                                        'transOtherRight'
			                        ];
			                        var ad_css_name = [
				                        'header',
                                        'trans-operation-wrapper',
                                        'dictionary-explain-video',
                                        'trans-left',
                                        'output-hd',
                                        'spread-wrap',
                                        'divide-wrap',
                                        'footer.cleafix'
			                        ];
                                    var container_css_name = [
				                        'container',
                                        'main-outer',
                                        'main-inner'
			                        ];
			                        for (var i = 0; i < ad_id_name.length; i++) {
				                        $('#' + ad_id_name[i]).hide();
			                        }
			                        for (var i = 0; i < ad_css_name.length; i++) {
				                        $('.' + ad_css_name[i]).hide();
			                        }
                                    for (var i = 0; i < container_css_name.length; i++) {
				                        $('.' + container_css_name[i]).css('width','min-content');
			                        }
		                        },
		                        init: function() {
                                    this.clear();
                                    $('.trans-other-wrap-left-part').css('width','100%');
                                    $('.inner').css('margin','0');
                                    $('.inner').css('padding','0');
                                    $('.extra-wrap').hide();
                                    $('.trans-right').css('float','left');
                                    if(!isGetResult && document.getElementsByClassName('ordinary-output target-output clearfix').length>0){
                                        Callback.SendMessage(document.getElementsByClassName('ordinary-output target-output clearfix')[0].innerText, 'Baidu',count);
                                        isGetResult = true;
                                    }
                                    $('.output-mod.ordinary-wrap').removeClass('ordinary-wrap');
                                    window.addEventListener('resize',function(e) {
                                        $('.extra-wrap').hide();
                                    });
                                }
	                        }
                            var count = 0;
                            const Callback = chrome.webview.hostObjects.WebViewCallback;
                            var isGetResult = false;
                            document.scrollingElement.scrollTop=0;
                            document.scrollingElement.scrollLeft=0;
                            clearAd.init();
                            var timeoutID = setInterval(function() {
			                    clearAd.init();
                                count++;
                                if(count>3000){
                                    clearInterval(timeoutID);
                                }
		                    }, 10);                   
                        })";
    }
}
