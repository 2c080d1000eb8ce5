// The device tree: script/tree.js (written by the WebBox on each load of the tree frame) builds
// the nodes with gNode/insNode, drawTree draws them as nested lists into the element "tree";
// refreshIcons asks dev_treefrm.ajax every 10 s for the devices' images.
var ICONPATH = "";
function gNode(caption, icon, url) {
  return { caption: caption, icon: icon, url: url, children: [] };
}
function insNode(parent, node) {
  parent.children.push(node);
  return node;
}
function drawNode(node) {
  var html = '<li><a href="' + node.url + '" target="devfrm">';
  if (node.icon)
    html += '<img id="' + node.imgID + '" src="' + ICONPATH + node.icon + '" border="0"> ';
  html += node.caption + '</a>';
  if (node.children.length > 0) {
    html += '<ul>';
    for (var i = 0; i < node.children.length; i++)
      html += drawNode(node.children[i]);
    html += '</ul>';
  }
  return html + '</li>';
}
function drawTree() {
  if (typeof deviceTree != "undefined")
    document.getElementById("tree").innerHTML = '<ul class="tree">' + drawNode(deviceTree) + '</ul>';
  window.setInterval(refreshIcons, 10000);
}
function refreshIcons() {
  var req = new XMLHttpRequest();
  req.onreadystatechange = function() {
    if (req.readyState != 4 || req.status != 200) return;
    var items = req.responseText.split("|");
    for (var i = 0; i < items.length; i++) {
      var item = items[i].split("~");
      var img = document.getElementById(item[0]);
      if (img && item.length > 1) img.src = item[1];
    }
  };
  req.open("GET", "dev_treefrm.ajax", true);
  req.send(null);
}
