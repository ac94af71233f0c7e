// Shows the turntable frames images/Frame000001<ext> onwards: dragging sideways turns within an
// orbit, dragging up and down moves between the orbits.
(function () {
    var perOrbit = $(NumOrbitalImages), orbits = $(NumOrbits), extension = '$(ImageFileExt)';
    var view = document.getElementById('view');
    var frame = 0, orbit = 0, dragX = null, dragY = null;
    function name(index) {
        var digits = String(index);
        while (digits.length < 6) digits = '0' + digits;
        return 'images/Frame' + digits + extension;
    }
    function show() { view.src = name(1 + orbit * perOrbit + frame); }
    view.onmousedown = function (e) { dragX = e.clientX; dragY = e.clientY; };
    window.onmouseup = function () { dragX = null; };
    window.onmousemove = function (e) {
        if (dragX === null) return;
        var steps = Math.round((e.clientX - dragX) / 10), rows = Math.round((e.clientY - dragY) / 40);
        if (steps !== 0) { frame = ((frame + steps) % perOrbit + perOrbit) % perOrbit; dragX = e.clientX; }
        if (rows !== 0) { orbit = Math.min(orbits - 1, Math.max(0, orbit + rows)); dragY = e.clientY; }
        show();
    };
    show();
})();
