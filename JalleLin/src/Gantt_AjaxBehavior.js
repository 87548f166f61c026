// Client behavior of Gantt_AjaxExtender: shows the time items over the target element and
// reports a dragged item by a postback of 'Tid:IX:IY' to TargetControlIDForScript.
Type.registerNamespace('JalleLin');

JalleLin.Gantt_AjaxBehavior = function (element) {
    JalleLin.Gantt_AjaxBehavior.initializeBase(this, [element]);
};

JalleLin.Gantt_AjaxBehavior.prototype = {
    initialize: function () {
        JalleLin.Gantt_AjaxBehavior.callBaseMethod(this, 'initialize');
        var items = this._ClientTimeItems ? eval(this._ClientTimeItems) : [];
        if (this._DateScalerDetails) items.push(eval('(' + this._DateScalerDetails + ')'));
        for (var i = 0; i < items.length; i++) this._show(items[i]);
    },

    _show: function (item) {
        var src = item.Img || this._TimeItemMarkerImage, me = this;
        if (!src) return;
        var img = document.createElement('img'), style = img.style;
        img.src = src;
        style.position = 'absolute';
        style.left = item.IX + 'px';
        style.top = item.IY + 'px';
        style.zIndex = item.Z;
        this.get_element().parentNode.appendChild(img);
        img.onmousedown = function (down) {
            down = down || window.event;
            var vertical = me._Orientation == 1 || me._Orientation == 'Vertical', both = item.AY == 'true';
            var dx = down.clientX - item.IX, dy = down.clientY - item.IY;
            document.onmousemove = function (move) {
                move = move || window.event;
                if (!vertical || both) style.left = (item.IX = move.clientX - dx) + 'px';
                if (vertical || both) style.top = (item.IY = move.clientY - dy) + 'px';
                if (!me._RaiseChangeOnlyOnMouseUp) me._report(item);
                return false;
            };
            document.onmouseup = function () {
                document.onmousemove = document.onmouseup = null;
                me._report(item);
            };
            return false;
        };
    },

    _report: function (item) {
        __doPostBack(this._TargetControlIDForScript, item.Tid + ':' + item.IX + ':' + item.IY);
    }
};

['ClientGanttRows', 'ClientTimeItems', 'DateScalerDetails', 'Orientation', 'TimeItemMarkerImage',
    'TargetControlIDForScript', 'TimeItemCreateMode', 'RaiseChangeOnlyOnMouseUp'].forEach(function (name) {
    JalleLin.Gantt_AjaxBehavior.prototype['get_' + name] = function () { return this['_' + name]; };
    JalleLin.Gantt_AjaxBehavior.prototype['set_' + name] = function (value) { this['_' + name] = value; };
});

JalleLin.Gantt_AjaxBehavior.registerClass('JalleLin.Gantt_AjaxBehavior', Sys.UI.Behavior);
if (typeof (Sys) !== 'undefined') Sys.Application.notifyScriptLoaded();
