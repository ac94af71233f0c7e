// Shows images/panorama<ext> (an equirectangular image, the top half for the left eye of a
// top-bottom stereo image) and pans it horizontally while the mouse is dragged.
(function () {
    var stereo = $(UseStereoImagePanorama);
    var view = document.getElementById('view');
    var image = new Image();
    var offset = 0, dragX = null;
    function draw() {
        var height = view.clientHeight;
        var width = image.width * height / (stereo ? image.height / 2 : image.height);
        view.style.backgroundImage = 'url(' + image.src + ')';
        view.style.backgroundSize = width + 'px ' + (stereo ? 2 * height : height) + 'px';
        view.style.backgroundPosition = offset + 'px 0px';
    }
    image.onload = draw;
    image.src = 'images/panorama$(ImageFileExt)';
    view.onmousedown = function (e) { dragX = e.clientX; };
    window.onmouseup = function () { dragX = null; };
    window.onmousemove = function (e) {
        if (dragX === null) return;
        offset += e.clientX - dragX;
        dragX = e.clientX;
        draw();
    };
    window.onresize = draw;
})();
