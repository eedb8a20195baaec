# The console's commands; reload() reads this file again.

def commands():
    """commands(): lists the commands"""
    for command in (commands, fps, frustums, scenegraph):
        print(command.__doc__)

def fps(on):
    """fps(on): writes the frame rate to standard output once a second while on is True"""
    Kernel.fps(on)

def frustums():
    """frustums(): shows a wireframe frustum for each camera under the node 'cameras'"""
    renderer.show_camera_frustums()

def scenegraph():
    """scenegraph(): prints the scene graph's node tree to standard output"""
    Traverser().print_scenegraph(renderer.scenegraph)
