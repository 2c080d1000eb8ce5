// Refreshes a device page every 10 s from its ajax call (current_values.ajax, test_channels.ajax,
// dev_frm_multi.ajax): the time stamp into the element infoId, each value into <Name>_Val and
// <Name>_Unit, the devices' images and values of the multi-device page; NOT_MODIFIED changes nothing.
function pollValues(url, infoId) {
  window.setInterval(function() {
    var req = new XMLHttpRequest();
    req.onreadystatechange = function() {
      if (req.readyState != 4 || req.status != 200 || req.responseText == "NOT_MODIFIED") return;
      try {
        var data = JSON.parse(req.responseText);
        setText(infoId, data.TimeStamp);
        var rows = data.CurrentValues || data.TestChannels || [];
        for (var i = 0; i < rows.length; i++) {
          setText(rows[i].Name + "_Val", rows[i].Value);
          setText(rows[i].Name + "_Unit", rows[i].Unit);
        }
        var devices = data.Devices || [];
        for (var d = 0; d < devices.length; d++) {
          var img = document.getElementById(devices[d].imgID);
          if (img) img.src = devices[d].imgFile;
          for (var k = 0; k < devices[d].DynItems.length; k++)
            setText(devices[d].DynItems[k].ID, devices[d].DynItems[k].Value);
        }
      } catch (e) {}
    };
    req.open("GET", url, true);
    req.send(null);
  }, 10000);
}
function setText(id, text) {
  var element = document.getElementById(id);
  if (element && text != null) element.innerHTML = text;
}
